// Stand-in for the lighting device that the lighting SDK drives. It accepts init and uninit, and, while
// initialised, frames of 64 rows x 256 columns of 0x00BBGGRR colours; it keeps the last frame and counts them.
// When the environment variable AV_LIGHTING_FRAME names a file, each frame it receives is also written there
// as a PNG picture (256 x 64), so a run can see what reached the device.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Devices
{
    public static class LightingDevice
    {
        public const int Rows = 64;
        public const int Columns = 256;
        public const int NotInitialized = 1;

        private static readonly object _lock = new object();
        private static int[] _lastFrame;

        public static bool Initialized { get; private set; }

        public static int FrameCount { get; private set; }

        /// <summary>A copy of the last frame received, row by row, or null before any.</summary>
        public static int[] LastFrame
        {
            get { lock (_lock) return (int[])_lastFrame?.Clone(); }
        }

        public static int Init()
        {
            lock (_lock) Initialized = true;
            return 0;
        }

        public static int UnInit()
        {
            lock (_lock) Initialized = false;
            return 0;
        }

        /// <summary>Takes a frame of Rows x Columns colours; it is refused while the device isn't initialised.</summary>
        public static int ShowFrame(IntPtr colors)
        {
            var frame = new int[Rows * Columns];
            Marshal.Copy(colors, frame, 0, frame.Length);
            lock (_lock)
            {
                if (!Initialized) return NotInitialized;
                _lastFrame = frame;
                FrameCount++;
            }
            string file = Environment.GetEnvironmentVariable("AV_LIGHTING_FRAME");
            if (!string.IsNullOrEmpty(file)) Save(frame, file);
            return 0;
        }

        private static void Save(int[] frame, string file)
        {
            using (var picture = new Bitmap(Columns, Rows, PixelFormat.Format32bppArgb))
            {
                for (int i = 0; i < frame.Length; i++)
                {
                    int c = frame[i];
                    picture.SetPixel(i % Columns, i / Columns, Color.FromArgb(c & 255, (c >> 8) & 255, (c >> 16) & 255));
                }
                picture.Save(file, ImageFormat.Png);
            }
        }
    }
}
