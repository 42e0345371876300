/*
 * End-to-end tests of the visualizer program. It is driven through the example host's HTTP API and
 * watched through SignalR status pushes, mapper previews and the process list. xUnit builds one
 * Visualizer fixture for the whole AppTests class, so its status list, endpoints file and the
 * host's stored settings carry over from test to test. That is why each test first puts the state
 * it needs. The fixture's constructor sets the environment variables and rewrites the installed
 * config before it starts the host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AudioVisualizerApp.SignalR;
using AudioVisualizerApp.WebApi;
using AudioVisualizerHost;
using AudioVisualizerMapperLib;
using Contract.AudioVisualizerLib;
using Contract.Common;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Xunit;

/// <summary>
/// The example host in this process at the App.config address, with two playback endpoints, a 3 kHz tone on the
/// capture stand-in, and the visualizer program installed in a folder of its own, its config pointed at the host.
/// A SignalR client listens to the statuses the program reports.
/// </summary>
public sealed class Visualizer : IDisposable
{
    public static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app-run");
    public readonly string Endpoints = Path.Combine(Root, "endpoints.txt");
    public readonly string Game = Path.Combine(Root, "avtestgame");
    private readonly HttpClient _http;
    private readonly HubConnection _hub;
    private readonly List<AVStatusEnum> _statuses = new List<AVStatusEnum>();

    public Visualizer()
    {
        // A leftover run folder is removed first, because File.Copy below does not overwrite and
        // would throw on files from an earlier run.
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
        string install = Path.Combine(Root, "install", "AudioVisualizer");
        Directory.CreateDirectory(install);
        foreach (string file in Directory.GetFiles(Path.Combine(Repository(), "AudioVisualizerApp", "bin", "AudioVisualizer")))
            File.Copy(file, Path.Combine(install, Path.GetFileName(file)));
        // The installed copy's config is rewritten in place, so the build output it came from
        // stays as built and only this install talks to the App.config address.
        File.WriteAllText(Path.Combine(install, "ChromaVisualizer.exe.config"), File.ReadAllText(Path.Combine(install, "ChromaVisualizer.exe.config"))
            .Replace("http://127.0.0.1:8731/", System.Configuration.ConfigurationManager.AppSettings["uri"]).Replace("\"2000\"", "\"500\""));
        // Copies of sleep run as a process named avtestgame, and its seconds argument keeps it
        // alive until it is killed.
        File.Copy("/bin/sleep", Game);
        // These two names appear after "defaultdevice", in file order, in the playback device list
        // checked by HttpClientReadsTheSettings.
        File.WriteAllText(Endpoints, "Speakers\nHeadphones\n");
        Environment.SetEnvironmentVariable("AV_ENDPOINTS", Endpoints);
        Environment.SetEnvironmentVariable("AV_CAPTURE_WAV", Tone(Path.Combine(Root, "tone.wav")));
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        // Clients give a lost connection up (and close) after 6 s, the least SignalR allows.
        Microsoft.AspNet.SignalR.GlobalHost.Configuration.DisconnectTimeout = TimeSpan.FromSeconds(6);
        ExampleHost.Start(null, Path.Combine(Root, "settings"), Path.Combine(Root, "install"));
        _http = new HttpClient { BaseAddress = new Uri(ExampleHost.BaseUrl + "api/AudioVisualizer/") };
        _hub = new HubConnection(ExampleHost.SignalRUrl, useDefaultUrl: false);
        // The handler is registered before Start so no early push is missed. The lock is needed
        // because pushes arrive on SignalR's threads while Reports reads the list.
        _hub.CreateHubProxy("AudioVisualizerHub").On<AVStatusEnum>("AudioVisualizerStatusChanged", s => { lock (_statuses) _statuses.Add(s); });
        _hub.Start().Wait();
    }

    private static string Repository()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // This walks up from the test binaries to the folder holding the solution file. If no
        // ancestor has it, GetDirectoryName finally returns null and Path.Combine throws.
        while (!File.Exists(Path.Combine(dir, "AudioVisualizer.slnx")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }

    /// <summary>Ten seconds of a 3 kHz sine at half scale, 44.1 kHz mono 16-bit PCM.</summary>
    private static string Tone(string path)
    {
        const int rate = 44100;
        var data = new MemoryStream();
        var writer = new BinaryWriter(data);
        // The run is 441000 samples, ten seconds at 44100 a second, giving 882000 data bytes.
        for (int i = 0; i < rate * 10; i++)
            writer.Write((short)(16000 * Math.Sin(2 * Math.PI * 3000 * i / rate)));
        using (var wav = new BinaryWriter(File.Create(path)))
        {
            // In the standard WAVE header, the RIFF size is the data length plus 36: 4 bytes of
            // "WAVE", 24 of the fmt chunk and 8 of the data chunk header.
            wav.Write(Encoding.ASCII.GetBytes("RIFF")); wav.Write(36 + (int)data.Length); wav.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // Byte rate is 44100 × 2 = 88200 and block align is 2, because each frame is one
            // 16-bit mono sample.
            wav.Write(16); wav.Write((short)1); wav.Write((short)1); wav.Write(rate); wav.Write(rate * 2); wav.Write((short)2); wav.Write((short)16);
            wav.Write(Encoding.ASCII.GetBytes("data")); wav.Write((int)data.Length); wav.Write(data.ToArray());
        }
        return path;
    }

    public AudioVisualizer Get() => JsonConvert.DeserializeObject<AudioVisualizer>(_http.GetStringAsync("get").Result);

    public bool Put(string action, object body)
    {
        var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        // The response body is JSON for a bool, so a PUT the service refuses gives false rather
        // than an exception. The .Result calls block the test thread.
        return JsonConvert.DeserializeObject<bool>(_http.PutAsync(action, content).Result.Content.ReadAsStringAsync().Result);
    }

    /// <summary>Waits until the program has reported these statuses, in order, after those already seen.</summary>
    public void Reports(params AVStatusEnum[] expected)
    {
        int seen;
        // The count is taken before waiting so that statuses already seen can't satisfy the match.
        // With seen = 3 and two expected, the 4th and 5th must equal them in order.
        lock (_statuses) seen = _statuses.Count;
        Eventually(() => { lock (_statuses) return _statuses.Skip(seen).Take(expected.Length).SequenceEqual(expected); });
    }

    /// <summary>The next preview the program writes through the mapper.</summary>
    public Bitmap Preview()
    {
        // The sleep lets the program write a newer frame before the mapper read. Read returning
        // false fails the test.
        Thread.Sleep(1500);
        Assert.True(new AudioVisualizerMapper().Read(out PreviewImage image));
        return image.Bitmap();
    }

    /// <summary>Stops the service long enough for its hubs' clients to close, and starts it again.</summary>
    public void Restart()
    {
        ExampleHost.Stop();
        // Twelve seconds is twice the 6-second disconnect timeout set in the constructor, so every
        // hub client has closed before the host returns.
        Thread.Sleep(12000);
        ExampleHost.Start(null, Path.Combine(Root, "settings"), Path.Combine(Root, "install"));
        _hub.Start().Wait();
    }

    public static int Running(string name) => Process.GetProcessesByName(name).Length;

    public static void Eventually(Func<bool> condition)
    {
        var sw = Stopwatch.StartNew();
        // The condition is polled every 100 ms for up to 20 s. It is checked once more at the end,
        // so a condition that turns true at the deadline still passes.
        while (!condition() && sw.ElapsedMilliseconds < 20000)
            Thread.Sleep(100);
        Assert.True(condition());
    }

    public void Dispose()
    {
        // Putting state 0 before stopping leaves no program process behind, since state 0 leaves
        // none running in ProgramRunsAsTheStoredStateSays.
        Put("putavstatus", new AVStatus { State = 0 });
        _hub.Stop();
        ExampleHost.Stop();
    }
}

public class AppTests : IClassFixture<Visualizer>
{
    private const string Program = "ChromaVisualizer";
    private readonly Visualizer _visualizer;

    public AppTests(Visualizer visualizer)
    {
        _visualizer = visualizer;
    }

    /// <summary>The columns whose bottom pixel differs from the top-left one (the background).</summary>
    private static int[] Bars(Bitmap preview)
    {
        Color background = preview.GetPixel(0, 0);
        // Only row 63 of columns 0 to 255 is scanned, so the preview must be at least 256 wide and
        // 64 high. A bar counts wherever its bottom pixel differs from the background.
        return Enumerable.Range(0, 256).Where(x => preview.GetPixel(x, 63) != background).ToArray();
    }

    [Fact]
    public async Task HttpClientReadsTheSettings()
    {
        var callbacks = new AudioVisualizerCallbackClient();
        Assert.True(await callbacks.InitConnectionAccountsHub());
        Assert.NotEmpty(callbacks.GetIxtelinUserLoginToken());

        AudioVisualizer av = new AudioVisualizerHTTPClient(callbacks).GetAudioVisualizer();

        Assert.Equal(new[] { "defaultdevice", "Speakers", "Headphones" }, av.Device.PlaybackDevices.Take(3));
        Assert.Equal(_visualizer.Get(), av);
        callbacks.Stop();
    }

    [Fact]
    public async Task HubsStayStoppedWhenStoppedAndComeBackWithTheService()
    {
        // Properties start null, so a pushed update is visible as a non-null value.
        var callbacks = new AudioVisualizerCallbackClient { AudioVisualizer = new AudioVisualizer { Properties = null } };
        Assert.True(await callbacks.InitConnectionAccountsHub());
        Assert.True(await callbacks.InitConnectionAVHub());
        AVProperties stored = _visualizer.Get().Properties;

        Assert.True(callbacks.Stop());
        Thread.Sleep(2000);
        Assert.True(_visualizer.Put("putavproperties", stored));
        Thread.Sleep(1000);
        // While stopped, the client must ignore the put, so Properties stays null.
        Assert.Null(callbacks.AudioVisualizer.Properties);
        Assert.True(await callbacks.Start());

        // Started again, they also reconnect when the service is back after it went away.
        _visualizer.Restart();
        // The put is retried inside Eventually because the restarted service may still refuse it
        // or the client may not have reconnected yet.
        Visualizer.Eventually(() => _visualizer.Put("putavproperties", stored) && stored.Equals(callbacks.AudioVisualizer.Properties));
        callbacks.Stop();
    }

    [Fact]
    public void ProgramRunsAsTheStoredStateSays()
    {
        Assert.True(_visualizer.Put("putavstatus", new AVStatus { State = 0 }));
        // Going through 0 before 1 makes the program report Idle then Enable freshly, whatever
        // state an earlier test left behind.
        Assert.True(_visualizer.Put("putavstatus", new AVStatus { State = 1 }));
        Assert.Equal(1, Visualizer.Running(Program));
        _visualizer.Reports(AVStatusEnum.AVIdle, AVStatusEnum.AVEnable);

        // 2: it runs only while a listed application runs.
        Assert.True(_visualizer.Put("putavstatus", new AVStatus { State = 2, Applications = { _visualizer.Game } }));
        _visualizer.Reports(AVStatusEnum.AVIdle);
        // Starting the listed game makes the program report Enable, and killing it brings back
        // Idle.
        using (Process game = Process.Start(_visualizer.Game, "60"))
        {
            _visualizer.Reports(AVStatusEnum.AVEnable);
            game.Kill();
        }
        _visualizer.Reports(AVStatusEnum.AVIdle);

        Assert.True(_visualizer.Put("putavstatus", new AVStatus { State = 0 }));
        Assert.Equal(0, Visualizer.Running(Program));
    }

    [Fact]
    public void ProgramDrawsAndFollowsThePushedSettings()
    {
        Assert.True(_visualizer.Put("putavpreview", new AVPreview { State = 1 }));
        Assert.True(_visualizer.Put("putavstatus", new AVStatus { State = 0 }));
        Assert.True(_visualizer.Put("putavstatus", new AVStatus { State = 1 }));
        _visualizer.Reports(AVStatusEnum.AVIdle, AVStatusEnum.AVEnable);

        // The tone's bars on a black background.
        Bitmap preview = _visualizer.Preview();
        // The 3 kHz tone lights exactly columns 32 to 39, eight bars.
        Assert.Equal(Enumerable.Range(32, 8), Bars(preview));
        Assert.Equal(Color.FromArgb(0, 0, 0), preview.GetPixel(0, 0));

        var red = new RzColor { Red = 255 };
        Assert.True(_visualizer.Put("putavvisualization", new AVVisualization { ActiveEffect = "static", Brightness = 100, Color = red }));
        Assert.True(_visualizer.Put("putavbackground", new AVBackground { ActiveBackground = "static", Brightness = 100, Color = new RzColor { Blue = 255 } }));
        preview = _visualizer.Preview();
        // Column 35 lies inside the tone's bar range, so its bottom pixel shows the bar colour.
        Color background = preview.GetPixel(0, 0), bar = preview.GetPixel(35, 63);
        Assert.True(background.B > 240 && background.R == 0 && background.G == 0, background.ToString());
        Assert.True(bar.R > 240 && bar.G == 0 && bar.B == 0, bar.ToString());

        // A device that isn't there captures nothing, a listed one captures again.
        Assert.True(_visualizer.Put("putavplaybackdevice", new AVPlaybackDevice { ActivePlaybackDevice = "Nowhere" }));
        // Each attempt costs the 1.5 s sleep in Preview, so the 20-second wait allows roughly a
        // dozen reads.
        Visualizer.Eventually(() => Bars(_visualizer.Preview()).Length == 0);
        Assert.True(_visualizer.Put("putavplaybackdevice", new AVPlaybackDevice { ActivePlaybackDevice = "Headphones" }));
        Visualizer.Eventually(() => Bars(_visualizer.Preview()).Length == 8);

        // An endpoint that comes is reported to the service.
        File.AppendAllText(_visualizer.Endpoints, "USB Speakers\n");
        _visualizer.Reports(AVStatusEnum.AVDisable);
    }
}
