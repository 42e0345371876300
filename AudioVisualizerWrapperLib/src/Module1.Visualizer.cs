// The visualizer's own logic, written as the rest of the module: raw offsets into the native blocks.
// CAudioVisualizer (328740 bytes): +12 float bands[256]; frames of 64 rows x 256 columns of 0x00BBGGRR pixels at
// +1036 (the background), +66572 (the foreground) and +132108 (the current frame, pointed at from +263180);
// +263188 and +263192 the two animation steps; +328720 the recorder and +328728 the lighting SDK object, in
// 8-byte slots so that 64-bit pointers fit.
// CAudioRecorder (84 bytes): +0 the capture and +8 its thread (GC handles); +16 the stop flag; +56 and +64 the
// two buffers of 512 samples; +76 the read and +80 the write index.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Devices;

internal partial class Module1 {
    // The FFT's constants: pi and 2*pi, set on rfft's first call.
    [FixedAddressValueType]
    internal static int fftConstantsPending = 1;

    [FixedAddressValueType]
    internal static float fftPi;

    [FixedAddressValueType]
    internal static float fftTwoPi;

    internal static unsafe CAudioVisualizer* ConstructVisualizer(CAudioVisualizer* h)
    {
        // The block starts zeroed: no recorder, silent bands, black frames, both steps at 0.
        for (uint i = 0u; i < 328740u; i++)
        {
            ((byte*)h)[i] = 0;
        }
        *(CppImplementationDetails.FrameArray**)((byte*)h + 263180) = (CppImplementationDetails.FrameArray*)((byte*)h + 132108);
        CChromaSDKImpl* chromaSdk = ConstructChromaSdk((CChromaSDKImpl*)@new(8u));
        InitChromaSdkPointer((std.ChromaSdkUniquePtr*)((byte*)h + 328728), chromaSdk);
        ChromaSdkInitialize(chromaSdk);
        return h;
    }

    internal static unsafe void DestructVisualizer(CAudioVisualizer* h)
    {
        ShutdownVisualizer(h);
        CAudioRecorder* recorder = *(CAudioRecorder**)((byte*)h + 328720);
        if (recorder != null)
        {
            DestroyRecorder(recorder);
        }
        DestroyChromaSdkPointer((std.ChromaSdkUniquePtr*)((byte*)h + 328728));
    }

    internal static unsafe void ChangeAudioDevice(CAudioVisualizer* h, string name)
    {
        // The current recorder is stopped and freed before another endpoint is opened, and the lighting device,
        // uninitialised by a stop, is initialised again.
        CAudioRecorder* recorder = *(CAudioRecorder**)((byte*)h + 328720);
        if (recorder != null)
        {
            DestroyRecorder(recorder);
            *(CAudioRecorder**)((byte*)h + 328720) = null;
        }
        CChromaSDKImpl* chromaSdk = *(CChromaSDKImpl**)((byte*)h + 328728);
        if (chromaSdk != null)
        {
            ChromaSdkInitialize(chromaSdk);
        }
        // "defaultdevice" captures the default playback endpoint; any other name, the first active endpoint whose
        // friendly name contains it, both in upper case. With no such endpoint nothing is captured.
        string wanted = name.ToUpperInvariant();
        string endpoint = null;
        if (wanted != "DEFAULTDEVICE")
        {
            endpoint = Array.Find(LoopbackCapture.Endpoints(), friendly => friendly.ToUpperInvariant().Contains(wanted));
            if (endpoint == null)
            {
                return;
            }
        }
        LoopbackCapture capture = LoopbackCapture.Open(endpoint);
        if (capture != null)
        {
            *(CAudioRecorder**)((byte*)h + 328720) = StartRecorder(capture);
        }
    }

    internal static unsafe CAudioRecorder* StartRecorder(LoopbackCapture capture)
    {
        CAudioRecorder* h = (CAudioRecorder*)@new(84u);
        for (uint i = 0u; i < 84u; i++)
        {
            ((byte*)h)[i] = 0;
        }
        *(IntPtr*)h = GCHandle.ToIntPtr(GCHandle.Alloc(capture));
        *(float**)((byte*)h + 56) = (float*)@new(2048u);
        *(float**)((byte*)h + 64) = (float*)@new(2048u);
        Thread thread = new Thread(RecorderThreadStart);
        thread.IsBackground = true;
        *(IntPtr*)((byte*)h + 8) = GCHandle.ToIntPtr(GCHandle.Alloc(thread));
        thread.Start((IntPtr)h);
        return h;
    }

    internal static unsafe void RecorderThreadStart(object context)
    {
        void* recorder = ((IntPtr)context).ToPointer();
        try
        {
            RecorderThreadProc(recorder);
        }
        catch (DllNotFoundException)
        {
            // Off Windows there is no COM library to enter an apartment with, and the capture needs none.
            CaptureLoop((CAudioRecorder*)recorder);
        }
    }

    internal static unsafe void StopRecorder(CAudioRecorder* h)
    {
        // The capture loop sees the flag within one pass; the thread is waited for.
        *(int*)((byte*)h + 16) = 1;
        ((Thread)GCHandle.FromIntPtr(*(IntPtr*)((byte*)h + 8)).Target).Join();
    }

    internal static unsafe void DestroyRecorder(CAudioRecorder* h)
    {
        StopRecorder(h);
        GCHandle.FromIntPtr(*(IntPtr*)h).Free();
        GCHandle.FromIntPtr(*(IntPtr*)((byte*)h + 8)).Free();
        delete(*(void**)((byte*)h + 56), 2048u);
        delete(*(void**)((byte*)h + 64), 2048u);
        delete((void*)h, 84u);
    }

    internal static unsafe void CaptureLoop(CAudioRecorder* h)
    {
        LoopbackCapture capture = (LoopbackCapture)GCHandle.FromIntPtr(*(IntPtr*)h).Target;
        int channels = capture.Channels;
        float[] packet = new float[capture.SampleRate / 10 * channels];
        int filled = 0;
        // Each pass takes what the endpoint played since the last one (at most 100 ms), mixes the channels down
        // to one and appends it to the write buffer. A full buffer of 512 samples is handed over by moving the
        // write index, but only once the reader has taken the one before; until then it is filled anew.
        while (*(int*)((byte*)h + 16) == 0)
        {
            int count = capture.Read(packet);
            for (int i = 0; i < count; i += channels)
            {
                float sum = 0f;
                for (int c = 0; c < channels; c++)
                {
                    sum = sum + packet[i + c];
                }
                int write = *(int*)((byte*)h + 80);
                (*(float**)((byte*)h + 56 + write * 8))[filled] = sum / channels;
                filled = filled + 1;
                if (filled == 512)
                {
                    filled = 0;
                    if (*(int*)((byte*)h + 76) == write)
                    {
                        Thread.MemoryBarrier();
                        *(int*)((byte*)h + 80) = (write + 1) & 1;
                    }
                }
            }
            Thread.Sleep(5);
        }
    }

    internal static unsafe int ReadSpectrum(CAudioRecorder* h, float* bands, int boost)
    {
        float* samples;
        int hr = GetRecordedBuffer(h, &samples);
        if (hr < 0)
        {
            return hr;
        }
        // The 512 samples, Hann-windowed, go through the real FFT as 256 complex bins; a bin's magnitude times
        // the boost raises its band when higher than what is left of it after the decay.
        float* data = stackalloc float[512];
        float* window = stackalloc float[512];
        for (int i = 0; i < 512; i++)
        {
            data[i] = samples[i];
        }
        hanning(window, 512u);
        apply_window(data, window, 512u);
        rfft(data, 256, 1u);
        for (int i = 0; i < 256; i++)
        {
            float level = sqrtf(data[i * 2] * data[i * 2] + data[i * 2 + 1] * data[i * 2 + 1]) * boost;
            if (level > bands[i])
            {
                bands[i] = level;
            }
        }
        return 0;
    }

    internal static unsafe void DrawBackground(CAudioVisualizer* h, string name, int brightness, uint* colors, uint* markers, int count, uint color)
    {
        DrawEffect(h, (AVPIXELS*)((byte*)h + 1036), name, brightness, colors, markers, count, color);
    }

    internal static unsafe void DrawForeground(CAudioVisualizer* h, string name, int brightness, uint* colors, uint* markers, int count, uint color)
    {
        DrawEffect(h, (AVPIXELS*)((byte*)h + 66572), name, brightness, colors, markers, count, color);
    }

    internal static unsafe void DrawEffect(CAudioVisualizer* h, AVPIXELS* pixels, string name, int brightness, uint* colors, uint* markers, int count, uint color)
    {
        float step = *(float*)((byte*)h + 263188);
        switch (name)
        {
            case "spectrum":
                // A rainbow across the columns that moves with the first step.
                FillRainbow(brightness, step, pixels);
                break;
            case "wheel":
                // One hue on every pixel, turning with the first step.
                FillRainbowSolid(brightness, step, pixels);
                break;
            case "static":
                FillSolid(brightness, color, pixels);
                break;
            case "wave":
                // The colour in a sine wave, two periods over the 64 palette entries, that moves with the second
                // step (180 steps a period): down the rows, and out from the middle along the top row.
                uint* palette = stackalloc uint[64];
                double phase = *(float*)((byte*)h + 263192) * Math.PI / 90d;
                for (int i = 0; i < 64; i++)
                {
                    palette[i] = BlendColors(0u, color, (sinf((float)(i * Math.PI / 16d - phase)) + 1f) * 0.5f);
                }
                FillPaletteMirrored(brightness, palette, 64, pixels);
                break;
            case "custom":
                // The colour stops (markers 0-100, in order) across the columns: the first colour up to the first
                // marker, blends between neighbouring markers, the last colour after the last. No stops: the colour.
                if (count == 0)
                {
                    FillSolid(brightness, color, pixels);
                    break;
                }
                FillSolid(brightness, *colors, pixels);
                for (int i = 1; i < count; i++)
                {
                    if (markers[i - 1] < markers[i])
                    {
                        FillGradientRange(brightness, colors[i - 1], colors[i], pixels, (int)markers[i - 1], (int)markers[i]);
                    }
                }
                if (markers[count - 1] < 100u)
                {
                    FillGradientRange(brightness, colors[count - 1], colors[count - 1], pixels, (int)markers[count - 1], 100);
                }
                break;
            default:
                // "off", like any other name, is black.
                FillSolid(0, 0u, pixels);
                break;
        }
    }

    internal static unsafe void RenderFrame(CAudioVisualizer* h, bool reactive)
    {
        float* bands = (float*)((byte*)h + 12);
        uint* background = (uint*)((byte*)h + 1036);
        uint* foreground = (uint*)((byte*)h + 66572);
        uint* frame = *(uint**)((byte*)h + 263180);
        // The audio level is the highest band over the 64 rows, at most 1. A reactive background is dimmed to
        // it through the HSV value of each pixel.
        float level = 0f;
        for (int i = 0; i < 256; i++)
        {
            level = Math.Max(level, bands[i]);
        }
        level = Math.Min(level / 64f, 1f);
        long hsv;
        // Each column is a band: its level, in rows from the bottom, shows the foreground; the rest shows the
        // background.
        for (int column = 0; column < 256; column++)
        {
            int height = (int)Math.Min(Math.Max(bands[column], 0f), 64f);
            for (int row = 0; row < 64; row++)
            {
                int index = row * 256 + column;
                if (row >= 64 - height)
                {
                    frame[index] = foreground[index];
                }
                else if (reactive)
                {
                    rgb2hsv(background[index], (hsv_tag*)&hsv);
                    *((byte*)&hsv + 5) = (byte)(*((byte*)&hsv + 5) * level);
                    frame[index] = hsv2rgb((hsv_tag*)&hsv);
                }
                else
                {
                    frame[index] = background[index];
                }
            }
        }
        // The animation moves one step a frame; UpdateSpectrum wraps the steps.
        *(float*)((byte*)h + 263188) = *(float*)((byte*)h + 263188) + 1f;
        *(float*)((byte*)h + 263192) = *(float*)((byte*)h + 263192) + 1f;
    }

    internal static unsafe HBITMAP__* PreviewBitmap(CAudioVisualizer* h)
    {
        // GDI's CreateBitmap isn't there under Mono, so the bitmap handed back is its pixel block itself: the
        // current frame's 64 rows x 256 columns as opaque 0xAARRGGBB, which the caller copies and then frees.
        uint* frame = *(uint**)((byte*)h + 263180);
        uint* bits = (uint*)@new(65536u);
        for (int i = 0; i < 16384; i++)
        {
            uint pixel = frame[i];
            bits[i] = 0xFF000000u | (pixel & 0xFFu) << 16 | pixel & 0xFF00u | (pixel >> 16) & 0xFFu;
        }
        return (HBITMAP__*)bits;
    }
}
