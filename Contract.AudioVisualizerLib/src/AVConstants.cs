namespace Contract.AudioVisualizerLib
{
    /// <summary>
    /// Shared constants for the audio visualizer settings. The string values are the identifiers
    /// stored in the effect, background and device fields.
    /// </summary>
    public class AVConstants
    {
        public const int X_AXIS = 64;
        public const int Y_AXIS = 256;

        // visualizations
        public const string SPECTRUM = "spectrum";
        public const string WAVE = "wave";
        public const string WHEEL = "wheel";
        public const string CUSTOM = "custom";

        // background
        public const string STATIC = "static";

        /// <summary>
        /// Value meaning "off", kept next to the background and device identifiers.
        /// </summary>
        public const string OFF = "off";
        public const string DEFAULTDEVICE = "defaultdevice";
    }
}
