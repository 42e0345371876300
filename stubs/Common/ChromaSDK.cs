// Stand-in for the host service's lighting SDK manager (Common.ChromaSDKLib), which drives a lighting device and is
// outside this project: it records the states requested of it.
using System.Collections.Concurrent;

namespace Common.ChromaSDKLib
{
    public interface IChromaSDKManager
    {
        bool SetGlobalState(bool state);
        bool SetAppState(string applicationId, bool state);
    }

    public class ChromaSDKManager : IChromaSDKManager
    {
        /// <summary>
        /// The last global state requested, or null before any.
        /// </summary>
        public bool? GlobalState { get; private set; }

        /// <summary>
        /// The last state requested for each application.
        /// </summary>
        public ConcurrentDictionary<string, bool> AppStates { get; } = new ConcurrentDictionary<string, bool>();

        public bool SetGlobalState(bool state)
        {
            GlobalState = state;
            return true;
        }

        public bool SetAppState(string applicationId, bool state)
        {
            AppStates[applicationId] = state;
            return true;
        }
    }
}
