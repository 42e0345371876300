/*
 * Drives the native visualizer engine through AudioVisualizerWrapper the way the visualizer
 * program does. Audio comes from a generated WAV file named in AV_CAPTURE_WAV, Update advances the
 * spectrum, the Draw calls and Render compose a frame, and Preview returns it as a 256 by 64
 * bitmap. Frame and LitColumns turn that bitmap into row-major RGB values and the list of columns
 * holding any light, which the tests compare. The tests share environment variables and the static
 * counters of LightingDevice, so the assembly runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AudioVisualizerWrapperLib;
using Contract.AudioVisualizerLib;
using Contract.Common;
using Devices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine, through the wrapper as the visualizer program calls it.
public class EngineTests
{
    /// <summary>
    /// Two stops run from pure red at marker 0 to pure blue at marker 100; the custom background
    /// test reads both ends.
    /// </summary>
    private static readonly List<ColorStop> Stops = new List<ColorStop>
    {
        new ColorStop { Marker = 0, Color = new RzColor { Red = 255 } },
        new ColorStop { Marker = 100, Color = new RzColor { Blue = 255 } },
    };
    /// <summary>
    /// At brightness 100 the engine draws this as 0xC66331, that is 198, 99, 49, one or two below
    /// each channel.
    /// </summary>
    private static readonly RzColor Orange = new RzColor { Red = 200, Green = 100, Blue = 50 };

    // One second of a sine at the centre of FFT bin `bin` (512 samples at 44.1 kHz), half scale.
    private static string ToneWav(int bin)
    {
        string file = Path.Combine(Path.GetTempPath(), "engine-tone-" + bin + ".wav");
        using (var writer = new BinaryWriter(File.Create(file)))
        {
            // The header describes mono 16-bit PCM at 44100 Hz: byte rate 88200, block align 2,
            // and 44100 two-byte samples, 88200 data bytes. A sine at bin*44100/512 Hz (about 3790
            // Hz for 44) completes a whole number of periods per 512 samples, so its energy lands
            // on that one FFT bin. The amplitude of 16000 is about half of 32767.
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + 88200); writer.Write("WAVEfmt ".ToCharArray());
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(44100); writer.Write(88200);
            writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(88200);
            for (int i = 0; i < 44100; i++) writer.Write((short)(16000 * Math.Sin(2 * Math.PI * bin * i / 512)));
        }
        return file;
    }

    private static AudioVisualizerWrapper Capture(string wav, string device = "defaultdevice")
    {
        // The WAV path is set before ChangeAudioDevice starts the capture. The tone test later
        // clears it and changes device again to switch to silence.
        Environment.SetEnvironmentVariable("AV_CAPTURE_WAV", wav);
        var visualizer = new AudioVisualizerWrapper();
        visualizer.ChangeAudioDevice(device);
        return visualizer;
    }

    // Updates as the render timer does, giving the capture time to hand buffers over.
    private static void Pump(AudioVisualizerWrapper visualizer, int boost, int times = 25)
    {
        // 25 rounds of 15 ms give the capture about 375 ms to feed buffers. The 8 matches the
        // eight-column groups, such as 40 to 47, that the tests expect to light.
        for (int i = 0; i < times; i++)
        {
            Thread.Sleep(15);
            visualizer.Update(50, 8, boost);
        }
    }

    private static int[] Frame(AudioVisualizerWrapper visualizer, string background, int backgroundBrightness, string foreground, bool reactive = false)
    {
        visualizer.DrawBackground(background, backgroundBrightness, Stops, Orange);
        visualizer.DrawForeground(foreground, 100, Stops, Orange);
        visualizer.Render(reactive);
        using (Bitmap preview = visualizer.Preview())
        {
            Assert.Equal(new Size(256, 64), preview.Size);
            // Index i is row i/256 and column i%256, so frame[63*256 + 44] is column 44 of the
            // bottom row. The alpha byte is masked off to leave 0xRRGGBB.
            return Enumerable.Range(0, 64 * 256).Select(i => preview.GetPixel(i % 256, i / 256).ToArgb() & 0xFFFFFF).ToArray();
        }
    }

    private static int[] LitColumns(int[] frame)
    {
        // A column counts as lit when any of its 64 rows is not black; the result comes back in
        // ascending order.
        return Enumerable.Range(0, 256).Where(c => Enumerable.Range(0, 64).Any(r => frame[r * 256 + c] != 0)).ToArray();
    }

    [Fact]
    public void ToneRaisesItsBandsOnlyAndSilenceLetsThemDecay()
    {
        using (var visualizer = Capture(ToneWav(44)))
        {
            Pump(visualizer, 600);
            int[] frame = Frame(visualizer, "off", 100, "static");
            // Bin 44 lies in the group of bands 40-47, drawn from the bottom row up.
            Assert.Equal(Enumerable.Range(40, 8), LitColumns(frame));
            Assert.Equal(0xC66331, frame[63 * 256 + 44]);

            // Clearing the WAV path and changing device leaves no audio, and ten further updates
            // let every band decay to dark.
            Environment.SetEnvironmentVariable("AV_CAPTURE_WAV", null);
            visualizer.ChangeAudioDevice("defaultdevice");
            Pump(visualizer, 600, 10);
            Assert.Empty(LitColumns(Frame(visualizer, "off", 100, "static")));
        }
    }

    [Fact]
    public void EndpointsAreMatchedByFriendlyName()
    {
        string endpoints = Path.GetTempFileName();
        // The list has a blank line among its names. "speakers" in lower case still captures from
        // the first endpoint, while "Headset" matches none and its frame stays dark.
        File.WriteAllLines(endpoints, new[] { "Speakers (Test Audio)", "", "Headphones" });
        Environment.SetEnvironmentVariable("AV_ENDPOINTS", endpoints);
        try
        {
            using (var listed = Capture(ToneWav(44), "speakers"))
            using (var missing = Capture(ToneWav(44), "Headset"))
            {
                Pump(listed, 600);
                Pump(missing, 600);
                Assert.Equal(Enumerable.Range(40, 8), LitColumns(Frame(listed, "off", 100, "static")));
                Assert.Empty(LitColumns(Frame(missing, "off", 100, "static")));
            }
        }
        finally
        {
            // Cleared in finally so that later tests don't see this file even if an assertion here
            // fails.
            Environment.SetEnvironmentVariable("AV_ENDPOINTS", null);
        }
    }

    [Fact]
    public void EachBackgroundDrawsItsOwnPictureScaledByBrightness()
    {
        using (var visualizer = new AudioVisualizerWrapper())
        {
            string[] names = { "spectrum", "static", "wave", "wheel", "custom" };
            var pictures = names.Select(name => Frame(visualizer, name, 100, "off")).ToList();
            for (int i = 0; i < names.Length; i++)
            {
                for (int j = i + 1; j < names.Length; j++) Assert.NotEqual(pictures[i], pictures[j]);
            }
            Assert.All(Frame(visualizer, "off", 100, "off"), pixel => Assert.Equal(0, pixel));

            // Static is the colour, custom runs from the first stop's colour to the last's.
            Assert.All(pictures[1], pixel => Assert.Equal(0xC66331, pixel));
            Assert.Equal(0xFD0000, pictures[4][0]);
            Assert.Equal(0x0100FA, pictures[4][255]);
            // Brightness 50 about halves the static colour: 198, 99, 49 becomes 99, 49, 24, that
            // is 0x633118.
            Assert.All(Frame(visualizer, "static", 50, "off"), pixel => Assert.Equal(0x633118, pixel));
        }
    }

    [Fact]
    public void ResetAnimationRestartsTheMovingEffects()
    {
        using (var visualizer = new AudioVisualizerWrapper())
        {
            foreach (string name in new[] { "spectrum", "wheel", "wave" })
            {
                // After a reset, one update gives the same frame each time, while a second update
                // moves each animated background on.
                visualizer.ResetAnimation(0);
                visualizer.Update(50, 8, 600);
                int[] first = Frame(visualizer, name, 100, "off");
                visualizer.Update(50, 8, 600);
                Assert.NotEqual(first, Frame(visualizer, name, 100, "off"));
                visualizer.ResetAnimation(0);
                visualizer.Update(50, 8, 600);
                Assert.Equal(first, Frame(visualizer, name, 100, "off"));
            }
        }
    }

    [Fact]
    public void EachForegroundDrawsItsOwnBars()
    {
        using (var visualizer = Capture(ToneWav(44)))
        {
            // The boost is far above the 600 used elsewhere, so the bars stand tall. Each style
            // must still light only columns 40 to 47, yet draw them differently.
            Pump(visualizer, 100000);
            string[] names = { "spectrum", "static", "wave", "wheel", "custom" };
            var bars = names.Select(name => Frame(visualizer, "off", 100, name)).ToList();
            foreach (int[] frame in bars)
            {
                Assert.Equal(Enumerable.Range(40, 8), LitColumns(frame));
            }
            for (int i = 0; i < names.Length; i++)
            {
                for (int j = i + 1; j < names.Length; j++) Assert.NotEqual(bars[i], bars[j]);
            }
            Assert.Equal(0xC66331, bars[1][63 * 256 + 40]);
        }
    }

    [Fact]
    public void ReactiveBackgroundFollowsTheAudioLevel()
    {
        using (var loud = Capture(ToneWav(44)))
        using (var silent = Capture(null))
        {
            Pump(loud, 600);
            Pump(silent, 600);
            int[] still = Frame(loud, "static", 100, "off");
            int[] lit = Frame(loud, "static", 100, "off", true);
            Assert.Equal(0xC66331, still[0]);
            // The loudest band stands at about 26 of 64 rows, so the background's value is dimmed to it.
            Color dimmed = Color.FromArgb(lit[0]);
            Assert.InRange(dimmed.R, 20, 150);
            Assert.True(dimmed.R > dimmed.G && dimmed.G > dimmed.B);
            // With no audio the level is zero, so a reactive background goes fully black.
            Assert.All(Frame(silent, "static", 100, "off", true), pixel => Assert.Equal(0, pixel));
        }
    }

    [Fact]
    public void ApplySendsTheFrameToTheDeviceUntilStoppedAndCaptureRestarts()
    {
        using (var visualizer = Capture(ToneWav(44)))
        {
            Pump(visualizer, 600);
            int[] frame = Frame(visualizer, "custom", 100, "static");
            // FrameCount is static and counts across tests, so the checks use differences from
            // this starting value.
            int count = LightingDevice.FrameCount;
            visualizer.Apply();
            Assert.True(LightingDevice.Initialized);
            Assert.Equal(count + 1, LightingDevice.FrameCount);
            // The device holds 0x00BBGGRR colours, the preview the same colours as RGB.
            int[] shown = LightingDevice.LastFrame.Select(c => (c & 0xFF) << 16 | c & 0xFF00 | (c >> 16) & 0xFF).ToArray();
            Assert.Equal(frame, shown);

            // Stop releases the device. A later Apply sends nothing, and with capture stopped the
            // bars decay to dark.
            visualizer.Stop();
            Assert.False(LightingDevice.Initialized);
            visualizer.Apply();
            Assert.Equal(count + 1, LightingDevice.FrameCount);
            Pump(visualizer, 600, 10);
            Assert.Empty(LitColumns(Frame(visualizer, "off", 100, "static")));

            // ChangeAudioDevice starts capture again, after which the tone returns to columns 40
            // to 47 and Apply reaches the device once more.
            visualizer.ChangeAudioDevice("defaultdevice");
            Pump(visualizer, 600);
            Assert.Equal(Enumerable.Range(40, 8), LitColumns(Frame(visualizer, "off", 100, "static")));
            visualizer.Apply();
            Assert.Equal(count + 2, LightingDevice.FrameCount);
        }
    }
}
