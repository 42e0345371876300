using System;
using System.Threading.Tasks;
using Contract.AudioVisualizerLib;
using Microsoft.AspNet.SignalR.Client;

namespace AudioVisualizerCommonLib
{
    /// <summary>
    /// The settings UI's client of the service's "AudioVisualizerHub": tells of each status the visualizer program
    /// reports.
    /// </summary>
    public interface IAudioVisualizerHub
    {
        event Action<AVStatusEnum> OnAVChanged;

        /// <summary>Connects; does nothing when already connected or connecting. Throws when it can't connect.</summary>
        void Start();

        void Stop();
    }

    public class AudioVisualizerHub : IAudioVisualizerHub
    {
        private readonly HubConnection connection;

        public event Action<AVStatusEnum> OnAVChanged;

        public AudioVisualizerHub()
        {
            connection = new HubConnection(ServiceSettings.BaseUri + ServiceSettings.SignalRRoute, useDefaultUrl: false);
            IHubProxy proxy = connection.CreateHubProxy("AudioVisualizerHub");
            proxy.On<AVStatusEnum>("AudioVisualizerStatusChanged", status => OnAVChanged?.Invoke(status));
        }

        public void Start()
        {
            if (connection.State == ConnectionState.Disconnected)
            {
                // Started off the caller's thread, so waiting on it from the UI thread can't deadlock.
                Task.Run(() => connection.Start()).GetAwaiter().GetResult();
            }
        }

        public void Stop()
        {
            connection.Stop();
        }
    }
}
