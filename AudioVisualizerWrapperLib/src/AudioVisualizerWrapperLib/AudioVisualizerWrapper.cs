/*
 * Wraps a native visualizer object in a managed, disposable class. The constructor allocates and
 * constructs the object, and each public method passes the one stored pointer to a Module1
 * function. Preview copies a native pixel block into a new 256x64 Bitmap and frees that block.
 * Both paths through Dispose end in DestroyVisualizer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace AudioVisualizerWrapperLib
{
    public partial class AudioVisualizerWrapper : IDisposable
    {
        /// <summary>
        /// Holds null if the native allocation returned null; the forwarding methods pass it on
        /// without checking it.
        /// </summary>
        private unsafe CAudioVisualizer *_audioVisualizer;


        public unsafe AudioVisualizerWrapper()
        {
            this._audioVisualizer = null;
            CAudioVisualizer* block = (CAudioVisualizer*)Module1.@new(328740u);
            bool constructed = false;
            CAudioVisualizer* instance;
            try
            {
                if (block != null)
                {
                    instance = Module1.ConstructVisualizer(block);
                }
                else
                {
                    // If the allocation fails, the wrapper keeps a null pointer instead of
                    // throwing.
                    instance = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    // Runs only when ConstructVisualizer throws, so the raw block is freed with the same size it
                    // was allocated with; after a successful construction the block stays alive.
                    Module1.delete(block, 328740u);
                }
            }
            this._audioVisualizer = instance;
        }


        private void Destroy()
        {
            DestroyVisualizer();
        }

        public unsafe void ResetAnimation(float step)
        {
            Module1.SetVisualizerStep(this._audioVisualizer, step);
        }

        public unsafe void Stop()
        {
            Module1.ShutdownVisualizer(this._audioVisualizer);
        }

        public unsafe void Update(int decay, int scale, int boost)
        {
            Module1.UpdateSpectrum(this._audioVisualizer, decay, scale, boost);
        }

        public unsafe void Render([MarshalAs(UnmanagedType.U1)] bool reactive)
        {
            Module1.RenderFrame(this._audioVisualizer, reactive);
        }

        public unsafe void Apply()
        {
            Module1.ShowFrame(this._audioVisualizer);
        }

        public unsafe Bitmap Preview()
        {
            HBITMAP__ *pixels = Module1.PreviewBitmap(this._audioVisualizer);
            // At 32 bits per pixel, 256 x 64 pixels take 256 * 64 * 4 = 65536 bytes, which is the
            // byte count copied below.
            Bitmap bitmap = new Bitmap(256, 64, PixelFormat.Format32bppRgb);
            BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, 256, 64), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
            // A single flat copy treats the image as contiguous rows of 256 * 4 = 1024 bytes,
            // starting at Scan0.
            Buffer.MemoryCopy(pixels, (void*)bits.Scan0, 65536, 65536);
            bitmap.UnlockBits(bits);
            // The pixel block stays with the caller after the copy, so it is freed once the
            // Bitmap exists.
            Module1.delete(pixels, 65536u);
            return bitmap;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both the disposing and the finalizer path call DestroyVisualizer; the branch only
            // changes where the method returns.
            if (disposing)
            {
                DestroyVisualizer();
                return;
            }
            DestroyVisualizer();
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Tells the garbage collector to skip finalization for this object once it has been
            // disposed explicitly.
            GC.SuppressFinalize(this);
        }
    }
}
