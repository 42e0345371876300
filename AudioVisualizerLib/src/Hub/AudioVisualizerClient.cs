/*
 * A hub client identified only by its SignalR connection id.
 */
using Common.Internal;

namespace AudioVisualizerLib.Hub
{
    public class AudioVisualizerClient : HubClient
    {
        public AudioVisualizerClient(string connectionid) : base(connectionid)
        {
        }
    }
}
