/*
 * Keeps the list of connected visualizer clients and pushes settings and status changes to all of
 * them through the hub context. The constructor subscribes to the resolver's settings event, and
 * the property name in each event picks which section is broadcast. The hub context is fetched
 * only when a client connects, so any broadcast raised before the first connection is skipped by
 * the null-conditional calls.
 */
using Common.Internal;
using Microsoft.AspNet.SignalR;
using Contract.AudioVisualizerLib;

namespace AudioVisualizerLib.Hub
{
    public class AudioVisualizerHubManager : IAudioVisualizerHubManager, IHubManager<AudioVisualizerHubManager>
    {
        private readonly ITextLogger _logger;
        private IHubContext _context;
        private readonly IThreadSafeList<AudioVisualizerClient> _clients;
        private IDataAVResolver _avResolver;
        private IAVManager _manager; 
        #region Constructors
        public AudioVisualizerHubManager(ITextLogger logger, IThreadSafeList<AudioVisualizerClient> clients, IDataAVResolver avResolver, IAVManager manager)
        {
            _logger = logger;
            _clients = clients;
            _avResolver = avResolver;
            _manager = manager;

            _avResolver.OnAVSettingsUpdatedEvent += new OnAVSettingsUpdated(_avResolver_OnAVSettingsUpdatedEvent);
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// The property name is the section key: for example "AVPreview" sends only av.Preview,
        /// while "All" sends the whole object. An unknown key, an empty key or settings not yet
        /// loaded send nothing.
        /// </summary>
        private void _avResolver_OnAVSettingsUpdatedEvent(string property)
        {
            if (string.IsNullOrEmpty(property))
                return;

            var av = _avResolver.GetAudioVisualizer();
            if (av == null) 
                return;
         
            switch(property)
            {
                default:
                    return;
                case "All":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedAll(av);
                    return;
                case "AVBackground":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedBackground(av.Background);
                    return;
                case "AVPreview":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedPreview(av.Preview);
                    return;
                case "AVProperties":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedProperties(av.Properties);
                    return;
                case "AVStatus":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedStatus(av.Status);
                    return;
                case "AVVisualization":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedVisualization(av.Visualization);
                    return;
                 case "AVPlaybackDevice":
                    _context?.Clients.All.OnAudioVisualizerSettingsUpdatedPlaybackDevice(av.Device);
                    return;
            }

        }

        #endregion

        #region IHubManager Interface

        public void AudioVisualizerStatusChanged(AVStatusEnum status)
        {

            // Only Failed and Successful are stored on the AV manager; every status is still
            // broadcast to all clients.
            if ((status == AVStatusEnum.Failed) || (status == AVStatusEnum.Successful))
                _manager.AVStatus = status;

            _context?.Clients.All.AudioVisualizerStatusChanged(status);


        }

        /// <summary>
        /// Held here because the manager is a singleton and hub instances are not, so a preview set
        /// by one client can be read by another.
        /// </summary>
        public PreviewImage PreviewImage { get; set; }

        public void OnConnected(string connectionid)
        {
            // This is the only place _context is assigned, and it is fetched again on each
            // connect.
            _context = GlobalHost.ConnectionManager.GetHubContext<AudioVisualizerHub>();
            _clients?.Add(new AudioVisualizerClient(connectionid));
        }

        public void OnDisconnected(bool stopCalled, string connectionid)
        {
            // A fresh instance is passed, so the stored entry is removed only if the list matches
            // entries by connection id.
            _clients?.Remove(new AudioVisualizerClient(connectionid));
        }

        public void OnReconnected(string connectionid)
        {
            // A reconnect within the timeout had no disconnect before it, so the entry may be there.
            _clients?.Remove(new AudioVisualizerClient(connectionid));
            _clients?.Add(new AudioVisualizerClient(connectionid));
        }

        #endregion
    }
}
