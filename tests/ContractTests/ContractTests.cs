/*
 * Checks the shared contract types. A fully populated AudioVisualizer must clone into an equal but
 * independent copy. The preview mapper must keep images in storage that outlives each mapper
 * instance. PreviewImage equality and hashing must follow its bytes. Each mapper call uses a new
 * instance, so what Read returns can only come from what an earlier Write stored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AudioVisualizerMapperLib;
using Contract.AudioVisualizerLib;
using Contract.Common;
using Xunit;

public class ContractTests
{
    [Fact]
    public void CloneIsEqualAndIndependent()
    {
        // Every section gets at least one non-default value, nested lists and colours included, so
        // a clone that skipped any part would fail the equality checks.
        var av = new AudioVisualizer();
        av.Status.State = 2;
        av.Status.Applications.Add("/usr/bin/game");
        av.Device.ActivePlaybackDevice = "Speakers";
        av.Device.PlaybackDevices.AddRange(new[] { "defaultdevice", "Speakers" });
        av.Preview.State = 1;
        av.Visualization.ActiveEffect = "custom";
        av.Visualization.Effects.Add("custom");
        av.Visualization.ColorStops.Add(new ColorStop { Marker = 50, Color = new RzColor { Red = 1, Green = 2, Blue = 3 } });
        av.Visualization.Color = new RzColor { Red = 9 };
        av.Background.ActiveBackground = "wave";
        av.Background.Backgrounds.Add("wave");
        av.Background.Reactive = true;
        av.Background.ColorStops.Add(new ColorStop { Marker = 100, Color = new RzColor { Blue = 7 } });
        av.Properties.Decay = 3;
        av.Properties.Scale = 4;

        var clone = av.Clone();

        Assert.Equal(av, clone);
        Assert.Equal(av.GetHashCode(), clone.GetHashCode());
        Assert.Equal(av.ToString(), clone.ToString());

        // Each change reaches a different nested list or colour of the clone. The original must
        // keep its values, which shows the clone copies those objects instead of sharing them.
        clone.Status.Applications.Add("other");
        clone.Visualization.ColorStops[0].Color.Red = 200;
        clone.Background.ColorStops.Clear();
        clone.Background.Color.Green = 5;
        clone.Device.PlaybackDevices.Clear();
        Assert.Single(av.Status.Applications);
        Assert.Equal(1, av.Visualization.ColorStops[0].Color.Red);
        Assert.Single(av.Background.ColorStops);
        Assert.Equal(0, av.Background.Color.Green);
        Assert.Equal(2, av.Device.PlaybackDevices.Count);
        Assert.NotEqual(av, clone);
    }

    [Fact]
    public void MapperHandsOverThePreviewAndFailsBeforeAnyWrite()
    {
        // Removes a fixed temp file left by an earlier run; the Read below must then report no
        // image.
        File.Delete(Path.GetTempPath() + "2D49506F-96E3-410B-A73C-68A3CEE9830B");

        Assert.False(new AudioVisualizerMapper().Read(out var none));
        Assert.Null(none);

        // 5000 bytes of i*7 kept in a byte: for example, i = 37 gives 259, stored as 3. The later
        // 3-byte write must leave none of this longer content behind.
        var bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        new AudioVisualizerMapper().Write(new PreviewImage { ByteArrayImage = bytes });

        Assert.True(new AudioVisualizerMapper().Read(out var read));
        Assert.Equal(bytes, read.ByteArrayImage);

        // A smaller image replaces the larger one whole.
        new AudioVisualizerMapper().Write(new PreviewImage { ByteArrayImage = new byte[] { 1, 2, 3 } });
        Assert.True(new AudioVisualizerMapper().Read(out read));
        Assert.Equal(new byte[] { 1, 2, 3 }, read.ByteArrayImage);
    }

    [Fact]
    public void PreviewImagesCompareAndHashByTheirBytes()
    {
        var image = new PreviewImage { ByteArrayImage = new byte[] { 1, 2, 3 } };
        var clone = image.Clone();
        Assert.Equal(image, clone);
        Assert.Equal(image.GetHashCode(), clone.GetHashCode());

        // Images without bytes set equal each other and hash alike, and the comparison against a
        // filled image is checked both ways round.
        var none = new PreviewImage();
        Assert.Equal(none, new PreviewImage());
        Assert.Equal(none.GetHashCode(), new PreviewImage().GetHashCode());
        Assert.NotEqual(none, image);
        Assert.NotEqual(image, none);
    }
}
