using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace AudioVisualizerWrapperLib
{
    public partial class AudioVisualizerWrapper : IDisposable
    {
        private unsafe CAudioVisualizer *_audioVisualizer;


        public unsafe AudioVisualizerWrapper()
        {
            this._audioVisualizer = null;
            // This size must match the one passed to delete below.
            CAudioVisualizer* temp = (CAudioVisualizer*)Module1.@new(328740u);
            bool constructed = false;
            CAudioVisualizer* instance;
            try
            {
                if (temp != null)
                {
                    instance = Module1.agn(temp);
                }
                else
                {
                    instance = null;
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    // Runs only when agn throws, so the raw block is freed with the same size it
                    // was allocated with; after a successful construction the block stays alive.
                    Module1.delete(temp, 328740u);
                }
            }
            // The field is set only after construction completes, and it stays null when the
            // allocation returned null.
            this._audioVisualizer = instance;
        }


        private void Destroy()
        {
            ato();
        }

        public unsafe void ResetAnimation(float step)
        {
            Module1.agr(this._audioVisualizer, step);
        }

        public unsafe void Stop()
        {
            Module1.ags(this._audioVisualizer);
        }

        public unsafe void Update(int decay, int scale, int boost)
        {
            Module1.agt(this._audioVisualizer, decay, scale, boost);
        }

        public unsafe void Render([MarshalAs(UnmanagedType.U1)] bool reactive)
        {
            Module1.agy(this._audioVisualizer, reactive);
        }

        public unsafe void Apply()
        {
            Module1.agz(this._audioVisualizer);
        }

        public unsafe Bitmap Preview()
        {
            HBITMAP__ *temp = Module1.aha(this._audioVisualizer);
            Bitmap __return = Bitmap.FromHbitmap((IntPtr)(void*)temp);
            // The GDI handle stays with the caller after FromHbitmap, so it is deleted once the
            // Bitmap exists.
            Module1.DeleteObject((void*)temp);
            return __return;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ato();
                return;
            }
            ato();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
