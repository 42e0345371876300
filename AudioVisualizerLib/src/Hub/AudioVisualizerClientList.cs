/*
 * Thread-safe list of connected audio visualizer clients, built on the base list with a logger and
 * a fixed Name.
 */
using Common.Internal;

namespace AudioVisualizerLib.Hub
{
    public class AudioVisualizerClientList : ThreadSafeList<AudioVisualizerClient>
    {
        public AudioVisualizerClientList(ITextLogger logger) : base(logger)
        {
        }

        protected override string Name => "AudioVisualizerClientList";
    }
}
