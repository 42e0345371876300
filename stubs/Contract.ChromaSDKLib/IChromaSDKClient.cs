// Stand-in for the bigger program's lighting-SDK contract (Contract.ChromaSDKLib), which is outside this project:
// the client of the SDK's settings, whether the SDK is on and which applications may use it.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Contract.ChromaSDKLib
{
    public interface IChromaSDKClient
    {
        Task<ChromaSDKList> GetList();

        Task SetGlobalState(bool enabled);

        Task SetAppState(string id, bool enabled);
    }

    public class ChromaSDKList
    {
        public bool GlobalEnabled { get; set; }

        public List<ChromaApplication> ChromaApplications { get; set; } = new List<ChromaApplication>();
    }

    public class ChromaApplication
    {
        public string Id { get; set; }

        public bool Enabled { get; set; }
    }
}
