/*
 * Declares the contract for reading the whole visualizer configuration at once, writing it one
 * section at a time, and removing it. Each write and the delete return a bool.
 */
namespace Contract.AudioVisualizerLib
{
    public interface IAVResolver
    {
        AudioVisualizer GetAudioVisualizer();

        bool SetAVStatus(AVStatus status);
        bool SetAVPlaybackDevice(AVPlaybackDevice device);
        bool SetAVPreview(AVPreview preview);
        bool SetAVVisualization(AVVisualization vs);
        bool SetAVBackground(AVBackground bg);
        bool SetAVProperties(AVProperties props);

        /// <summary>
        /// Removes the stored configuration.
        /// </summary>
        bool DeleteAll();
    }
}
