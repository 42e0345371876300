// Stand-in for the shared state and clients of the host desktop program's framework, which is outside this project:
// module constants, application settings, navigation history, the account client and the lighting-SDK settings
// client (the SDK's settings live in the host; here they are kept in memory for the host's process).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Contract.ChromaSDKLib;

namespace Razer.Synapse3.Common
{
    public static class Constants
    {
        public enum ModuleCode
        {
            AUDIO_VISUALIZER = 12
        }

        public const string RAZER_AUDIOVISUALIZER_MODULE = "AudioVisualizer";
        public const string RAZER_CHROMABROADCASTER_MODULE = "LightingBroadcaster";
    }

    public class Device
    {
        public string Name { get; set; }
    }

    public class ApplicationSetting
    {
        private static readonly ApplicationSetting instance = new ApplicationSetting();

        public static ApplicationSetting GetApplicationSettingInstance() => instance;

        public object CurrentDevice { get; set; } = new Device();

        public bool WindowsHighContrastTheme { get; set; }
    }

    public class UserNavigationModel
    {
        public string MenuItem { get; set; }
        public string SubMenuItem { get; set; }
        public int SubMenuItemIndex { get; set; }
        public bool IsCurrent { get; set; }
        public string DeviceName { get; set; }
    }

    public class UserNavigationHistory
    {
        private static readonly UserNavigationHistory instance = new UserNavigationHistory();

        public static UserNavigationHistory GetInstance() => instance;

        /// <summary>Set by the host while it replays a back/forward move.</summary>
        public bool IsHistoryUpdate { get; set; }

        public List<UserNavigationModel> Entries { get; } = new List<UserNavigationModel>();
    }

    /// <summary>What the host reads and sets on a plug-in's main control when it navigates.</summary>
    public interface CommonNavigationalPropertiesInterface
    {
        int IsBackForward { get; set; }
        int SelectedTab { set; }
        bool IsMouseDown { get; set; }
        bool IsMouseUp { get; set; }
        bool IsFirstRun { get; set; }
        string SelectedGrid { set; }
    }

    public class AccountsClient : Interfaces.IAccountsClient
    {
        private static readonly AccountsClient instance = new AccountsClient();

        public static AccountsClient Instance() => instance;

        /// <summary>Raised by the host after the signed-in user's first sync.</summary>
        public event Action OnPostFirstSyncComplete;
    }

    public class ChromaSDKClient : IChromaSDKClient, IDisposable
    {
        private static readonly object gate = new object();
        private static bool globalEnabled = true;
        private static readonly Dictionary<string, bool> applications = new Dictionary<string, bool>();

        public Task<ChromaSDKList> GetList()
        {
            lock (gate)
            {
                return Task.FromResult(new ChromaSDKList
                {
                    GlobalEnabled = globalEnabled,
                    ChromaApplications = applications.Select(a => new ChromaApplication { Id = a.Key, Enabled = a.Value }).ToList()
                });
            }
        }

        public Task SetGlobalState(bool enabled)
        {
            lock (gate)
            {
                globalEnabled = enabled;
            }
            return Task.CompletedTask;
        }

        public Task SetAppState(string id, bool enabled)
        {
            lock (gate)
            {
                applications[id] = enabled;
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}

namespace Razer.Synapse3.Common.Interfaces
{
    public interface IAccountsClient
    {
        event Action OnPostFirstSyncComplete;
    }
}
