using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Contract.AudioVisualizerLib;
using Contract.Common;

[assembly: InternalsVisibleTo("EngineTests")]

namespace AudioVisualizerWrapperLib
{
    public partial class AudioVisualizerWrapper
    {
        /// <summary>
        /// Captures the playback endpoint with this friendly name, or the default one for "defaultdevice".
        /// </summary>
        public unsafe void ChangeAudioDevice(string device)
        {
            Module1.ChangeAudioDevice(this._audioVisualizer, device);
        }

        public void DrawBackground(string effect, int brightness, List<ColorStop> colorStops, RzColor color)
        {
            Draw(true, effect, brightness, colorStops, color);
        }

        public void DrawForeground(string effect, int brightness, List<ColorStop> colorStops, RzColor color)
        {
            Draw(false, effect, brightness, colorStops, color);
        }

        private unsafe void Draw(bool background, string effect, int brightness, List<ColorStop> colorStops, RzColor color)
        {
            // The stops go over in marker order, and colours as 0x00BBGGRR.
            ColorStop[] stops = colorStops.OrderBy(s => s.Marker).ToArray();
            uint* colors = stackalloc uint[stops.Length + 1];
            uint* markers = stackalloc uint[stops.Length + 1];
            for (int i = 0; i < stops.Length; i++)
            {
                colors[i] = ToColorRef(stops[i].Color);
                markers[i] = stops[i].Marker;
            }
            if (background)
            {
                Module1.DrawBackground(this._audioVisualizer, effect, brightness, colors, markers, stops.Length, ToColorRef(color));
            }
            else
            {
                Module1.DrawForeground(this._audioVisualizer, effect, brightness, colors, markers, stops.Length, ToColorRef(color));
            }
        }

        private static uint ToColorRef(RzColor color)
        {
            return (uint)(color.Blue << 16 | color.Green << 8 | color.Red);
        }

        /// <summary>
        /// The destructor's body: shut down, free the recorder and the lighting SDK object, then the block
        /// with the size it was allocated with. A second call finds nothing left to free.
        /// </summary>
        private unsafe void DestroyVisualizer()
        {
            CAudioVisualizer* instance = this._audioVisualizer;
            if (instance != null)
            {
                this._audioVisualizer = null;
                Module1.DestructVisualizer(instance);
                Module1.delete(instance, 328740u);
            }
        }
    }
}
