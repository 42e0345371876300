using System.Collections.Concurrent;
using Common.Internal;
using Contract.AudioVisualizerLib;
using Microsoft.AspNet.SignalR;

namespace AudioVisualizerLib.Hub
{
    /// <summary>
    /// Interface to provide hub manager functions.
    /// </summary>
    public interface IAudioVisualizerHubManager : IHubManager<AudioVisualizerHubManager>
    {
        /// <summary>
        /// Gets or sets the preview image backgrounds.
        /// </summary>
        /// 
        /// <value>
        /// The preview image instance.
        /// </value>
        /// 
        PreviewImage PreviewImage { get; set; }

        /// <summary>
        /// Announces <see cref="global::Contract.AudioVisualizerLib.AVStatusEnum"/> changed.
        /// </summary>
        /// 
        /// <param name="status">
        /// The <see cref="global::Contract.AudioVisualizerLib.AVStatusEnum"/>.
        /// </param>
        /// 
        void AudioVisualizerStatusChanged( AVStatusEnum status );
    }
}
