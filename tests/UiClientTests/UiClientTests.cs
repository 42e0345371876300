/*
 * Integration tests that drive the UI's AudioVisualizerClient against an example service host
 * running in the same process. The ServiceHost fixture prepares environment variables, an endpoint
 * file and an empty settings folder, then starts the host. xUnit shares that one host across every
 * test of the class and stops it on dispose, so values stored by one test stay visible to later
 * ones. Tests write through the client's Set methods and read back with GetAudioVisualizer.
 * ReportStatus plays the visualizer program by opening its own SignalR connection to the hub.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AudioVisualizerCommonLib;
using AudioVisualizerHost;
using Contract.AudioVisualizerLib;
using Contract.Common;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

/// <summary>
/// The example service host, started once in this process at the App.config address that the UI's client reads too,
/// with one playback endpoint "Speakers", fresh settings and a registry of its own.
/// </summary>
public sealed class ServiceHost : IDisposable
{
    public ServiceHost()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // The Mono registry is pointed at a folder under the test output directory.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "ui-client-registry"));
        // One endpoint name per line. GetReadsTheWholeSettings expects this single entry after
        // "defaultdevice".
        File.WriteAllText(Path.Combine(dir, "ui-client-endpoints.txt"), "Speakers\n");
        Environment.SetEnvironmentVariable("AV_ENDPOINTS", Path.Combine(dir, "ui-client-endpoints.txt"));
        // Removing earlier settings makes each run start from fresh values. The existence check is
        // needed because Directory.Delete throws on a missing folder.
        if (Directory.Exists(Path.Combine(dir, "ui-client-settings")))
            Directory.Delete(Path.Combine(dir, "ui-client-settings"), true);
        // All setup comes before Start, so it is in place when the host comes up.
        ExampleHost.Start();
    }

    public void Dispose() => ExampleHost.Stop();
}

public class UiClientTests : IClassFixture<ServiceHost>
{
    /// <summary>
    /// xUnit builds a new test class instance per test, so each test gets its own client while the
    /// host stays shared.
    /// </summary>
    private readonly AudioVisualizerClient client = new AudioVisualizerClient();

    /// <summary>Sends a status to the hub as the visualizer program does.</summary>
    private static async Task ReportStatus(AVStatusEnum status)
    {
        // With useDefaultUrl false, SignalRUrl is used as given, with no "/signalr" appended. The
        // using block closes the connection after each report.
        using (var program = new HubConnection(ExampleHost.SignalRUrl, useDefaultUrl: false))
        {
            IHubProxy hub = program.CreateHubProxy("AudioVisualizerHub");
            await program.Start();
            // Awaiting Invoke means the hub has been called before the caller goes on to assert.
            await hub.Invoke("AudioVisualizerStatusChanged", status);
        }
    }

    [Fact]
    public async Task GetReadsTheWholeSettings()
    {
        AudioVisualizer av = await client.GetAudioVisualizer();

        Assert.Equal(new[] { "defaultdevice", "Speakers" }, av.Device.PlaybackDevices);
        Assert.Equal(new[] { "spectrum", "static", "wave", "wheel", "custom" }, av.Visualization.Effects);
        Assert.Contains("off", av.Background.Backgrounds);
    }

    [Fact]
    public async Task StatusAndPlaybackDeviceAreStored()
    {
        string app = typeof(UiClientTests).Assembly.Location;

        Assert.True(client.Set(new AVStatus { State = 0, Applications = { app } }));
        Assert.True(client.Set(new AVPlaybackDevice { ActivePlaybackDevice = "Speakers" }));

        AudioVisualizer av = await client.GetAudioVisualizer();
        Assert.Equal(new[] { app }, av.Status.Applications);
        Assert.Equal("Speakers", av.Device.ActivePlaybackDevice);
    }

    [Fact]
    public async Task VisualizationBackgroundAndPropertiesAreStored()
    {
        var stops = new[] { new ColorStop { Marker = 0, Color = new RzColor { Red = 255 } }, new ColorStop { Marker = 100, Color = new RzColor { Blue = 255 } } };

        Assert.True(client.Set(new AVVisualization { ActiveEffect = "custom", Brightness = 40, ColorStops = { stops[0], stops[1] }, Color = new RzColor { Green = 9 } }));
        Assert.True(client.Set(new AVBackground { ActiveBackground = "static", Reactive = true, Brightness = 20, ColorStops = { stops[1] }, Color = new RzColor { Red = 7 } }));
        Assert.True(client.Set(new AVProperties { Decay = 60, Scale = 8 }));

        AudioVisualizer av = await client.GetAudioVisualizer();
        Assert.Equal("custom", av.Visualization.ActiveEffect);
        Assert.Equal(40u, av.Visualization.Brightness);
        Assert.Equal(stops, av.Visualization.ColorStops);
        Assert.Equal(new RzColor { Green = 9 }, av.Visualization.Color);
        Assert.Equal("static", av.Background.ActiveBackground);
        Assert.True(av.Background.Reactive);
        Assert.Equal(new[] { stops[1] }, av.Background.ColorStops);
        Assert.Equal(60u, av.Properties.Decay);
        Assert.Equal(8u, av.Properties.Scale);
    }

    [Fact]
    public async Task PreviewIsStored()
    {
        Assert.True(client.Set(new AVPreview { State = 1 }));

        Assert.Equal(1u, (await client.GetAudioVisualizer()).Preview.State);
    }

    [Fact]
    public async Task StatusEnumIsTheServicesStatusOfTheProgram()
    {
        await ReportStatus(AVStatusEnum.Successful);
        Assert.Equal(AVStatusEnum.Successful, client.GetAudioVisualizerPreviewStatus());

        // Setting State 0 makes the preview status read Off, even right after the program reported
        // Successful.
        client.Set(new AVStatus { State = 0 });
        Assert.Equal(AVStatusEnum.Off, client.GetAudioVisualizerPreviewStatus());
    }

    [Fact]
    public async Task HubRaisesOnAVChangedWhenTheProgramReportsAStatus()
    {
        var received = new TaskCompletionSource<AVStatusEnum>();
        var hub = new AudioVisualizerHub();
        // TrySetResult keeps the first status and ignores later ones without throwing.
        hub.OnAVChanged += status => received.TrySetResult(status);
        hub.Start();
        hub.Start();

        await ReportStatus(AVStatusEnum.AVIdle);

        // The 10-second delay acts as a timeout. If the event never comes, the delay wins and
        // Assert.Same fails instead of the test hanging.
        Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
        Assert.Equal(AVStatusEnum.AVIdle, received.Task.Result);
        hub.Stop();
    }
}
