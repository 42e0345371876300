// Stand-in for the audio library's Windows endpoint API (NAudio.CoreAudioApi), which needs the Windows audio
// service and fails under Mono. The active playback endpoints are the friendly names listed, one a line (blank
// lines ignored), in the text file that the environment variable AV_ENDPOINTS names; unset or missing means no
// endpoints. The file is read on each enumeration and polled while notification clients are registered, and
// they are told of the endpoints that come and go (the device id is the friendly name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi.Interfaces;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    /// <summary>
    /// Names an endpoint property; the stand-in reports no property changes.
    /// </summary>
    public struct PropertyKey
    {
    }

    public class MMDevice
    {
        public MMDevice(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        public string FriendlyName { get; }
    }

    public class MMDeviceEnumerator
    {
        private const int PollMilliseconds = 500;

        private readonly List<IMMNotificationClient> _clients = new List<IMMNotificationClient>();
        private Timer _poll;
        private List<string> _known;

        /// <summary>
        /// The listed endpoints are active playback endpoints: capture endpoints and other states give none.
        /// </summary>
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState dwStateMask)
        {
            if (dataFlow == DataFlow.Capture || !dwStateMask.HasFlag(DeviceState.Active))
                return new MMDevice[0];
            return (ReadEndpoints() ?? new List<string>()).Select(name => new MMDevice(name)).ToList();
        }

        public int RegisterEndpointNotificationCallback(IMMNotificationClient client)
        {
            lock (_clients)
            {
                _clients.Add(client);
                if (_poll == null)
                {
                    _known = ReadEndpoints() ?? new List<string>();
                    _poll = new Timer(_ => Poll(), null, PollMilliseconds, PollMilliseconds);
                }
            }
            return 0;
        }

        private void Poll()
        {
            List<string> now = ReadEndpoints();
            if (now == null)
                return;
            IMMNotificationClient[] clients;
            List<string> added, removed;
            lock (_clients)
            {
                added = now.Except(_known).ToList();
                removed = _known.Except(now).ToList();
                _known = now;
                clients = _clients.ToArray();
            }
            foreach (var client in clients)
            {
                foreach (var name in removed)
                    client.OnDeviceRemoved(name);
                foreach (var name in added)
                    client.OnDeviceAdded(name);
            }
        }

        private static List<string> ReadEndpoints()
        {
            string file = Environment.GetEnvironmentVariable("AV_ENDPOINTS");
            try
            {
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    return new List<string>();
                return File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
            }
            catch (IOException)
            {
                // The file is being rewritten: no answer now, the next read sees it whole.
                return null;
            }
        }
    }
}

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string deviceId, DeviceState newState);

        void OnDeviceAdded(string pwstrDeviceId);

        void OnDeviceRemoved(string deviceId);

        void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId);

        void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key);
    }
}
