using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

// The rules of Module1 that the spectrum and the effects rest on.
public unsafe class RuleTests
{
    [Fact]
    public void WindowedRealFftOfASinePeaksAtItsBin()
    {
        float* data = stackalloc float[512];
        float* window = stackalloc float[512];
        Module1.hanning(window, 512u);
        Assert.Equal(0f, window[0]);
        Assert.Equal(1f, window[256], 5);
        Assert.Equal(window[1], window[511], 5);

        for (int i = 0; i < 512; i++) data[i] = (float)Math.Sin(2 * Math.PI * 32 * i / 512);
        Module1.apply_window(data, window, 512u);
        Module1.rfft(data, 256, 1u);
        float[] magnitudes = Enumerable.Range(0, 256).Select(k => (float)Math.Sqrt(data[2 * k] * data[2 * k] + data[2 * k + 1] * data[2 * k + 1])).ToArray();
        // Hann spreads the sine over its bin and the two beside it, at half height; the rest stays near zero.
        Assert.Equal(0.25f, magnitudes[32], 3);
        Assert.Equal(0.125f, magnitudes[31], 3);
        Assert.Equal(0.125f, magnitudes[33], 3);
        Assert.True(magnitudes.Where((m, k) => k < 31 || k > 33).All(m => m < 0.001f));
    }

    [Fact]
    public void RecordedBuffersAreHandedOverInTurn()
    {
        byte* recorder = (byte*)Marshal.AllocHGlobal(84);
        float* first = stackalloc float[512];
        float* second = stackalloc float[512];
        *(float**)(recorder + 56) = first;
        *(float**)(recorder + 64) = second;
        *(int*)(recorder + 76) = 0;
        *(int*)(recorder + 80) = 0;
        float* buffer;
        try
        {
            // Equal indices: nothing ready.
            Assert.Equal(-2147467259, Module1.GetRecordedBuffer((CAudioRecorder*)recorder, &buffer));
            Assert.True(buffer == null);
            *(int*)(recorder + 80) = 1;
            Assert.Equal(0, Module1.GetRecordedBuffer((CAudioRecorder*)recorder, &buffer));
            Assert.True(buffer == first);
            Assert.Equal(-2147467259, Module1.GetRecordedBuffer((CAudioRecorder*)recorder, &buffer));
            *(int*)(recorder + 80) = 0;
            Assert.Equal(0, Module1.GetRecordedBuffer((CAudioRecorder*)recorder, &buffer));
            Assert.True(buffer == second);
        }
        finally
        {
            Marshal.FreeHGlobal((IntPtr)recorder);
        }
    }

    [Fact]
    public void SpectrumDecaysThenAveragesGroupsOfBands()
    {
        byte* visualizer = (byte*)Marshal.AllocHGlobal(328740);
        try
        {
            for (int i = 0; i < 328740; i++) visualizer[i] = 0;
            float* bands = (float*)(visualizer + 12);
            bands[0] = 80f;
            bands[255] = 160f;
            // Decay 50 halves every band; each group of 40 is its sum over 40, the short last one (16 bands) too.
            Module1.UpdateSpectrum((CAudioVisualizer*)visualizer, 50, 40, 600);
            Assert.Equal(1f, bands[0]);
            Assert.Equal(1f, bands[39]);
            Assert.Equal(0f, bands[40]);
            Assert.Equal(2f, bands[240]);
            Assert.Equal(2f, bands[255]);
            // The steps wrap: the first within [0, 360), the second within [0, 2340).
            *(float*)(visualizer + 263188) = 360f;
            *(float*)(visualizer + 263192) = -1f;
            Module1.UpdateSpectrum((CAudioVisualizer*)visualizer, 50, 40, 600);
            Assert.Equal(0f, *(float*)(visualizer + 263188));
            Assert.Equal(2340f, *(float*)(visualizer + 263192));
        }
        finally
        {
            Marshal.FreeHGlobal((IntPtr)visualizer);
        }
    }

    [Fact]
    public void FillsScaleByBrightnessAndPaintTheirColumns()
    {
        uint* pixels = stackalloc uint[64 * 256];
        Module1.FillSolid(100, 0x000080FFu, (AVPIXELS*)pixels);
        Assert.Equal(0x00007FFDu, pixels[0]);
        Assert.Equal(0x00007FFDu, pixels[63 * 256 + 255]);

        // A gradient paints only the columns of its marker range, from the first colour to the second.
        Module1.FillGradientRange(100, 0x000000FFu, 0x00FF0000u, (AVPIXELS*)pixels, 50, 100);
        Assert.Equal(0x00007FFDu, pixels[127]);
        Assert.Equal(0x000000FDu, pixels[128]);
        Assert.Equal(0x00F70004u, pixels[63 * 256 + 255]);
        Assert.Equal(0x007F007Fu, Module1.BlendColors(0x000000FFu, 0x00FF0000u, 0.5f));

        // The mirrored palette: the top row runs from the last entry at the edges to the first in the middle,
        // the other rows from the last entry near the top to the first at the bottom.
        uint* palette = stackalloc uint[2] { 0x000000FFu, 0x0000FF00u };
        Module1.FillPaletteMirrored(100, palette, 2, (AVPIXELS*)pixels);
        Assert.Equal(0x0000FD00u, pixels[0]);
        Assert.Equal(0x000000FDu, pixels[128]);
        Assert.Equal(0x0000FD00u, pixels[255]);
        Assert.Equal(0x0000FD00u, pixels[256]);
        Assert.Equal(0x000000FDu, pixels[63 * 256]);
    }

    [Fact]
    public void HsvRoundTripKeepsTheColourAndScalesByValue()
    {
        long hsv = 0;
        Module1.rgb2hsv(0x003264C8u, (hsv_tag*)&hsv);
        Assert.Equal(20, *(int*)&hsv);
        Assert.Equal(200, *((byte*)&hsv + 5));
        Assert.Equal(0x003264C8u, Module1.hsv2rgb((hsv_tag*)&hsv));
        *((byte*)&hsv + 5) = 100;
        Assert.Equal(0x00193264u, Module1.hsv2rgb((hsv_tag*)&hsv));
    }
}
