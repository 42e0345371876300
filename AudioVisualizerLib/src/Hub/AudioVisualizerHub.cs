/*
 * SignalR hub that forwards connection lifecycle events and client calls to the singleton hub
 * manager. Connect, disconnect and reconnect pass the caller's connection id to the manager before
 * running the base handler. The preview image getter, the preview image setter and the status call
 * go straight to the manager. State therefore lives in the manager rather than in the hub
 * instance, which SignalR creates per call.
 */
using Common.Internal;
using Microsoft.AspNet.SignalR;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Contract.AudioVisualizerLib;

namespace AudioVisualizerLib.Hub
{
    /// <summary>
    /// Clients address the hub by this name.
    /// </summary>
    [HubName("AudioVisualizerHub")]
    public class AudioVisualizerHub : Microsoft.AspNet.SignalR.Hub
    {
        private readonly ITextLogger _logger;
        private readonly IAudioVisualizerHubManager _manager;

        public AudioVisualizerHub(ITextLogger logger, IAudioVisualizerHubManager manager)
        {
            _logger = logger;
            _manager = manager;
        }

        public override Task OnConnected()
        {
            _manager?.OnConnected(Context.ConnectionId);
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            _manager?.OnDisconnected(stopCalled, Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        public override Task OnReconnected()
        {
            _manager?.OnReconnected(Context.ConnectionId);
            return base.OnReconnected();
        }

        public PreviewImage GetPreviewImage()
        {
            return _manager.PreviewImage;
        }

        public void SetPreviewImage(PreviewImage img)
        {
            _manager.PreviewImage = img;
        }

        public void AudioVisualizerStatusChanged(AVStatusEnum status)
        {
            _manager.AudioVisualizerStatusChanged(status);
        }
    }
}
