/*
 * Runs the audio visualizer service module end to end. Most tests start an example host on a free
 * loopback port with its own settings folder and call the controller's actions over HTTP. Where
 * broadcasts matter, a SignalR client listens. Listeners are subscribed before the call that
 * raises them, and a restart on the same folder checks what was really saved. Tests that start the
 * stub visualizer program set its state back to 0 at the end, so later process counts start from
 * zero.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using AudioVisualizerHost;
using AudioVisualizerLib.Hub;
using Common.ChromaSDKLib;
using Common.Internal;
using Contract.AudioVisualizerLib;
using Contract.Central;
using Contract.Common;
using Xunit;

/// <summary>
/// The service module through its real controller and hub, as the example host serves them over HTTP, with a
/// real SignalR client connected.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// Process name of the compiled stub program without .exe, as Service.Running counts it.
    /// </summary>
    private const string Program = "ChromaVisualizer";
    /// <summary>
    /// The fixed lists the service reports and puts in place of any list a client sends;
    /// backgrounds add "off".
    /// </summary>
    private static readonly string[] Effects = { "spectrum", "static", "wave", "wheel", "custom" };
    private static readonly string[] Backgrounds = { "spectrum", "static", "wave", "wheel", "custom", "off" };

    [Fact]
    public void GetGivesTheStoredDefaultsWithTheEndpointsAndDropsWhatIsGone()
    {
        using (var service = new Service())
        {
            // A new host writes default settings straight away.
            Assert.True(File.Exists(service.SettingsFile));
            AudioVisualizer av = service.Get<AudioVisualizer>("get");
            // defaultdevice comes first, then the endpoint file's names in order, with its blank
            // line left out.
            Assert.Equal(new[] { "defaultdevice", "Speakers", "Headphones" }, av.Device.PlaybackDevices);
            Assert.Equal("defaultdevice", av.Device.ActivePlaybackDevice);
            Assert.Equal(Effects, av.Visualization.Effects);
            Assert.Equal(Backgrounds, av.Background.Backgrounds);

            // Only this application exists on disk. At the next read the missing path is dropped
            // and this one kept.
            string game = Path.Combine(service.Storage, "game.exe");
            File.WriteAllText(game, "");
            Assert.True(service.Put("putavstatus", new AVStatus { Applications = { game, "/no/such/game.exe" } }));
            Assert.True(service.Put("putavplaybackdevice", new AVPlaybackDevice { ActivePlaybackDevice = "Headphones" }));
            Assert.Equal("Headphones", service.Get<AudioVisualizer>("get").Device.ActivePlaybackDevice);
            try
            {
                // Endpoints is shared with the other tests. Dropping Headphones sends the active
                // device back to defaultdevice, and finally restores the file.
                File.WriteAllText(Service.Endpoints, "Speakers\n");
                av = service.Get<AudioVisualizer>("get");
                Assert.Equal(new[] { "defaultdevice", "Speakers" }, av.Device.PlaybackDevices);
                Assert.Equal("defaultdevice", av.Device.ActivePlaybackDevice);
                Assert.Equal(new[] { game }, av.Status.Applications);
            }
            finally
            {
                File.WriteAllText(Service.Endpoints, "Speakers\n\nHeadphones\n");
            }
        }
    }

    [Fact]
    public void PutAVStatusStartsAndStopsTheProgram()
    {
        using (var service = new Service())
        {
            // State 1 launches one program instance and reports Startup; State 2 keeps that one
            // instance without starting another.
            Assert.True(service.Put("putavstatus", new AVStatus { State = 1 }));
            Assert.Equal(1, Service.Running(Program));
            Assert.Equal(AVStatusEnum.Startup, service.Get<AVStatusEnum>("getavstatusenum"));
            Assert.True(service.Put("putavstatus", new AVStatus { State = 2 }));
            Assert.Equal(1, Service.Running(Program));

            // State 0 ends the program, and the reported status returns to Off.
            Assert.True(service.Put("putavstatus", new AVStatus { State = 0 }));
            Assert.Equal(0, Service.Running(Program));
            Assert.Equal(AVStatusEnum.Off, service.Get<AVStatusEnum>("getavstatusenum"));
        }
    }

    [Fact]
    public async Task PutAVPlaybackDeviceStoresBroadcastsAndKeepsOnlyTheDefaultInTheList()
    {
        // The made-up list isn't kept: the broadcast carries only defaultdevice. The active device
        // is stored and is read back after a restart.
        var (received, restarted) = await PutAndReceive("putavplaybackdevice",
            new AVPlaybackDevice { ActivePlaybackDevice = "Speakers", PlaybackDevices = { "made up" } },
            "OnAudioVisualizerSettingsUpdatedPlaybackDevice");
        Assert.Equal(new AVPlaybackDevice { ActivePlaybackDevice = "Speakers", PlaybackDevices = { "defaultdevice" } }, received);
        Assert.Equal("Speakers", restarted.Device.ActivePlaybackDevice);
    }

    [Fact]
    public async Task PutAVPreviewStoresAndBroadcasts()
    {
        var (received, restarted) = await PutAndReceive("putavpreview", new AVPreview { State = 1 }, "OnAudioVisualizerSettingsUpdatedPreview");
        Assert.Equal(1u, received.State);
        Assert.Equal(received, restarted.Preview);
    }

    [Fact]
    public async Task PutAVVisualizationStoresBroadcastsAndResetsTheEffects()
    {
        var sent = new AVVisualization
        {
            ActiveEffect = "wave",
            Effects = { "made up" },
            Brightness = 40,
            ColorStops = { new ColorStop { Marker = 50, Color = new RzColor { Red = 9 } } },
            Color = new RzColor { Blue = 7 }
        };
        var (received, restarted) = await PutAndReceive("putavvisualization", sent, "OnAudioVisualizerSettingsUpdatedVisualization");
        // The service replaces the sent effect list with its own, so the expected value takes that
        // list before comparing. All other fields arrive and are stored as sent.
        sent.Effects = new System.Collections.Generic.List<string>(Effects);
        Assert.Equal(sent, received);
        Assert.Equal(sent, restarted.Visualization);
    }

    [Fact]
    public async Task PutAVBackgroundStoresBroadcastsAndResetsTheBackgrounds()
    {
        var sent = new AVBackground
        {
            ActiveBackground = "static",
            Backgrounds = { "made up" },
            Reactive = true,
            Brightness = 60,
            ColorStops = { new ColorStop { Marker = 100, Color = new RzColor { Green = 3 } } },
            Color = new RzColor { Red = 200 }
        };
        var (received, restarted) = await PutAndReceive("putavbackground", sent, "OnAudioVisualizerSettingsUpdatedBackground");
        // As with effects, the background list becomes the fixed one and everything else is kept.
        sent.Backgrounds = new System.Collections.Generic.List<string>(Backgrounds);
        Assert.Equal(sent, received);
        Assert.Equal(sent, restarted.Background);
    }

    [Fact]
    public async Task PutAVPropertiesStoresAndBroadcasts()
    {
        var (received, restarted) = await PutAndReceive("putavproperties", new AVProperties { Decay = 2, Scale = 9 }, "OnAudioVisualizerSettingsUpdatedProperties");
        Assert.Equal(new AVProperties { Decay = 2, Scale = 9 }, received);
        Assert.Equal(received, restarted.Properties);
    }

    [Fact]
    public void NullColourStopsAndColourKeepTheStoredOnesAndAnEmptyListClears()
    {
        using (var service = new Service())
        {
            var stops = new[] { new ColorStop { Marker = 10, Color = new RzColor { Red = 1 } } };
            // First stores a stop and a colour, then sends both as null. That leaves the stored
            // ones in place while the effect name still changes.
            Assert.True(service.Put("putavvisualization", new AVVisualization { ActiveEffect = "custom", ColorStops = { stops[0] }, Color = new RzColor { Green = 4 } }));
            Assert.True(service.Put("putavvisualization", new AVVisualization { ActiveEffect = "wheel", ColorStops = null, Color = null }));

            AVVisualization kept = service.Get<AudioVisualizer>("get").Visualization;
            Assert.Equal("wheel", kept.ActiveEffect);
            Assert.Equal(stops, kept.ColorStops);
            Assert.Equal(new RzColor { Green = 4 }, kept.Color);

            // Here ColorStops keeps the object initializer's empty list, not null, so the stored
            // stops are cleared. The colour, null again, is kept.
            Assert.True(service.Put("putavvisualization", new AVVisualization { ActiveEffect = "wheel", Color = null }));
            Assert.Empty(service.Get<AudioVisualizer>("get").Visualization.ColorStops);
        }
    }

    [Fact]
    public async Task ANullBodyOrAFailedSaveGivesFalseAndRaisesNothing()
    {
        using (var service = new Service())
        using (var client = new ServiceClient(service))
        {
            // Subscribed before any put. Since the two failing puts raise nothing, the first
            // broadcast to arrive is the one with Decay 2.
            Task<AVProperties> next = client.Next<AVProperties>(client.AV, "OnAudioVisualizerSettingsUpdatedProperties");
            Assert.False(service.Put("putavproperties", null));

            string folder = Path.GetDirectoryName(service.SettingsFile);
            // A file where the settings folder was makes the save fail, which the action reports
            // as false. Removing that file lets the next save succeed.
            Directory.Delete(folder, true);
            File.WriteAllText(folder, "");
            Assert.False(service.Put("putavproperties", new AVProperties { Decay = 1 }));
            File.Delete(folder);

            Assert.True(service.Put("putavproperties", new AVProperties { Decay = 2 }));
            Assert.Equal(2u, (await ServiceClient.Within(next)).Decay);
        }
    }

    [Fact]
    public void SettersBeforeAnySignInGiveFalse()
    {
        // A resolver built directly on fresh Accounts with no user signed in. Setting a section
        // gives false, and reading the whole settings gives null.
        var accounts = new Common.IxtelinCentral.Accounts.Accounts();
        var resolver = new AudioVisualizerLib.Storage.AudioVisualizerDataResolver(
            new TextLogger(), new Common.Storage.Utility(accounts, Path.GetTempPath()), new Common.Storage.ServerWriter(), accounts);

        Assert.False(resolver.SetAVStatus(new AVStatus { State = 1 }));
        Assert.Null(resolver.GetAudioVisualizer());
    }

    [Fact]
    public void DeleteAllRemovesTheStoredSettings()
    {
        using (var service = new Service())
        {
            Assert.True(File.Exists(service.SettingsFile));
            Assert.True(service.Send(HttpMethod.Delete, "deleteall"));
            Assert.False(File.Exists(service.SettingsFile));
            // With nothing stored any more, a second delete gives false.
            Assert.False(service.Send(HttpMethod.Delete, "deleteall"));
        }
    }

    [Fact]
    public async Task PreviewImageIsOneForHttpAndHub()
    {
        using (var service = new Service())
        using (var client = new ServiceClient(service))
        {
            // No image has been put yet, so the action returns null. After that, a put over HTTP
            // is read through the hub, and a hub set is read through HTTP.
            Assert.Null(service.Get<PreviewImage>("getpreviewimage"));
            Assert.True(service.Put("putpreviewimage", new PreviewImage { ByteArrayImage = new byte[] { 1, 2, 3 } }));
            Assert.Equal(new byte[] { 1, 2, 3 }, (await client.AV.Invoke<PreviewImage>("GetPreviewImage")).ByteArrayImage);

            await client.AV.Invoke("SetPreviewImage", new PreviewImage { ByteArrayImage = new byte[] { 9 } });
            Assert.Equal(new byte[] { 9 }, service.Get<PreviewImage>("getpreviewimage").ByteArrayImage);
        }
    }

    [Fact]
    public async Task GetAVStatusEnumKeepsOnlyTheFinalOutcomesThatClientsReport()
    {
        using (var service = new Service())
        using (var client = new ServiceClient(service))
        {
            Assert.Equal(AVStatusEnum.Off, service.Get<AVStatusEnum>("getavstatusenum"));
            // Failed is kept as the reported status, and AVIdle, reported after it, leaves Failed
            // in place.
            await client.AV.Invoke("AudioVisualizerStatusChanged", AVStatusEnum.Failed);
            Assert.Equal(AVStatusEnum.Failed, service.Get<AVStatusEnum>("getavstatusenum"));
            await client.AV.Invoke("AudioVisualizerStatusChanged", AVStatusEnum.AVIdle);
            Assert.Equal(AVStatusEnum.Failed, service.Get<AVStatusEnum>("getavstatusenum"));
        }
    }

    [Fact]
    public async Task HubTracksItsClientsAndRelaysTheStatusToAll()
    {
        using (var service = new Service())
        using (var sender = new ServiceClient(service))
        {
            // The host's container keeps one entry per connected hub client. The polls wait up to
            // 10 seconds for connects and disconnects to register.
            var clients = ExampleHost.Container.GetInstance<IThreadSafeList<AudioVisualizerClient>>();
            var other = new ServiceClient(service);
            Service.Eventually(() => clients.Count == 2);

            Task<AVStatusEnum> atOther = other.Next<AVStatusEnum>(other.AV, "AudioVisualizerStatusChanged");
            Task<AVStatusEnum> atSender = sender.Next<AVStatusEnum>(sender.AV, "AudioVisualizerStatusChanged");
            // Both listeners are subscribed first; the hub relays the status to every client, the
            // sender included.
            await sender.AV.Invoke("AudioVisualizerStatusChanged", AVStatusEnum.AVEnable);
            Assert.Equal(AVStatusEnum.AVEnable, await ServiceClient.Within(atOther));
            Assert.Equal(AVStatusEnum.AVEnable, await ServiceClient.Within(atSender));

            other.Dispose();
            Service.Eventually(() => clients.Count == 1);
        }
    }

    [Fact]
    public async Task SignInLoadsBroadcastsAllAndStartsTheProgramThatPauseStopped()
    {
        using (var service = new Service())
        using (var client = new ServiceClient(service))
        {
            Assert.True(service.Put("putavproperties", new AVProperties { Decay = 8, Scale = 3 }));
            Assert.True(service.Put("putavstatus", new AVStatus { State = 1 }));
            // The program was started by State 1; pause stops it while the stored state stays 1.
            ExampleHost.Command("pause");
            Assert.Equal(0, Service.Running(Program));

            Task<AudioVisualizer> all = client.Next<AudioVisualizer>(client.AV, "OnAudioVisualizerSettingsUpdatedAll");
            Task<SynapseLoginResult> login = client.Next<SynapseLoginResult>(client.Accounts, "OnLoginComplete");
            // Signing out clears the user's token. Signing in then loads the stored settings,
            // broadcasts them whole, reports Success and starts the program again.
            ExampleHost.Command("signout");
            Assert.Null((await client.Accounts.Invoke<IxtelinUserInfo>("GetIxtelinUser")).Token);
            ExampleHost.Command("signin");

            AudioVisualizer loaded = await ServiceClient.Within(all);
            Assert.Equal(1u, loaded.Status.State);
            Assert.Equal(8u, loaded.Properties.Decay);
            Assert.Equal(SynapseLoginResult.Success, await ServiceClient.Within(login));
            Assert.NotNull((await client.Accounts.Invoke<IxtelinUserInfo>("GetIxtelinUser")).Token);
            Assert.Equal(1, Service.Running(Program));

            // State 0 stops the program so later tests count from zero.
            Assert.True(service.Put("putavstatus", new AVStatus { State = 0 }));
        }
    }

    [Fact]
    public void NotificationsSwitchTheProgramAndTheLighting()
    {
        using (var service = new Service())
        {
            // The lighting manager is taken as its concrete type to read its global and
            // per-application states.
            var lighting = (ChromaSDKManager)ExampleHost.Container.GetInstance<IChromaSDKManager>();
            ExampleHost.Command("notify SwitchChromaVisualizerOn");
            Assert.Equal(1, Service.Running(Program));
            Assert.True(lighting.GlobalState);
            Assert.True(lighting.AppStates[Program + ".exe"]);
            Assert.Equal(1u, service.Get<AudioVisualizer>("get").Status.State);

            // Switching off turns the lighting off but leaves the program running.
            ExampleHost.Command("notify SwitchChromaVisualizerOff");
            Assert.False(lighting.GlobalState);
            Assert.Equal(1, Service.Running(Program));

            Assert.True(service.Put("putavstatus", new AVStatus { State = 0 }));
        }
    }

    /// <summary>
    /// Puts a section with a client connected, and gives what the client received and what a restarted host
    /// reads back from storage.
    /// </summary>
    private static async Task<(T received, AudioVisualizer restarted)> PutAndReceive<T>(string action, T section, string broadcast)
    {
        // The variable is replaced by Restart, which disposes the first host, so finally disposes
        // whichever host is current.
        var service = new Service();
        try
        {
            using (var client = new ServiceClient(service))
            {
                // Subscribed before the put so the broadcast cannot arrive unseen; Within fails
                // after 10 seconds without it.
                Task<T> next = client.Next<T>(client.AV, broadcast);
                Assert.True(service.Put(action, section));
                T received = await ServiceClient.Within(next);
                service = service.Restart();
                return (received, service.Get<AudioVisualizer>("get"));
            }
        }
        finally
        {
            service.Dispose();
        }
    }
}
