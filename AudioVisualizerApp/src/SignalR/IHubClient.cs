using System.Threading.Tasks;

namespace AudioVisualizerApp.SignalR
{
    /// <summary>
    /// Start and stop the client's hub listeners, each reporting success as a bool.
    /// </summary>
    public interface IHubClient
    {
        /// <summary>
        /// Start listening to events
        /// </summary>
        Task<bool> Start();

        /// <summary>
        /// Stop the event listener
        /// </summary>
        bool Stop();
    }
}
