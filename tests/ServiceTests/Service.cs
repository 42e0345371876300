using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AudioVisualizerHost;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.CSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The example host started in this process on a free loopback port, with its own settings folder, and an HTTP
/// client of the service module's actions.
/// </summary>
public sealed class Service : IDisposable
{
    public static readonly string Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "run");
    public static readonly string Endpoints = Path.Combine(Root, "endpoints.txt");
    public static readonly string Install = Path.Combine(Root, "install");

    static Service()
    {
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
        Directory.CreateDirectory(Path.Combine(Install, "AudioVisualizer"));
        File.WriteAllText(Endpoints, "Speakers\n\nHeadphones\n");
        Environment.SetEnvironmentVariable("AV_ENDPOINTS", Endpoints);
        // This process's own registry, so that hosts of other processes don't change the program's folder.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        // A throwaway visualizer program: it only runs, for a minute at most.
        var result = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Install, "AudioVisualizer", "ChromaVisualizer.exe") },
            "class P { static void Main() { System.Threading.Thread.Sleep(60000); } }");
        Assert.Empty(result.Errors);
    }

    private readonly HttpClient _http;

    public Service(string storage = null)
    {
        Storage = storage ?? Path.Combine(Root, Guid.NewGuid().ToString("N"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        ExampleHost.Start(Url, Storage, Install);
        _http = new HttpClient { BaseAddress = new Uri(Url + "api/audiovisualizer/") };
    }

    public string Url { get; }
    public string Storage { get; }
    public string SettingsFile => Path.Combine(Storage, ExampleHost.User, "AudioVisualizer.json");

    public T Get<T>(string action) => JsonConvert.DeserializeObject<T>(_http.GetStringAsync(action).Result);

    public bool Put(string action, object body) => Send(HttpMethod.Put, action, body);

    public bool Send(HttpMethod method, string action, object body = null)
    {
        var request = new HttpRequestMessage(method, action)
        {
            Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
        };
        HttpResponseMessage response = _http.SendAsync(request).Result;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonConvert.DeserializeObject<bool>(response.Content.ReadAsStringAsync().Result);
    }

    /// <summary>
    /// Stops this host and starts another on the same settings folder.
    /// </summary>
    public Service Restart()
    {
        Dispose();
        return new Service(Storage);
    }

    public void Dispose()
    {
        _http.Dispose();
        ExampleHost.Stop();
    }

    public static int Running(string name) => Process.GetProcessesByName(name).Length;

    public static void Eventually(Func<bool> condition)
    {
        var sw = Stopwatch.StartNew();
        while (!condition() && sw.ElapsedMilliseconds < 10000)
            Thread.Sleep(50);
        Assert.True(condition());
    }
}

/// <summary>
/// A SignalR client of the service's hubs, as the visualizer program and the settings UI connect.
/// </summary>
public sealed class ServiceClient : IDisposable
{
    private readonly HubConnection _connection;

    public ServiceClient(Service service)
    {
        _connection = new HubConnection(service.Url + "signalr", useDefaultUrl: false);
        AV = _connection.CreateHubProxy("AudioVisualizerHub");
        Accounts = _connection.CreateHubProxy("AccountsHub");
        _connection.Start().Wait();
    }

    public IHubProxy AV { get; }
    public IHubProxy Accounts { get; }

    /// <summary>
    /// The argument of the next call of <paramref name="method"/> on the proxy, as T.
    /// </summary>
    public Task<T> Next<T>(IHubProxy proxy, string method)
    {
        var received = new TaskCompletionSource<T>();
        Subscription subscription = proxy.Subscribe(method);
        Action<IList<JToken>> handler = null;
        handler = args =>
        {
            subscription.Received -= handler;
            received.TrySetResult(args[0].ToObject<T>());
        };
        subscription.Received += handler;
        return received.Task;
    }

    public static async Task<T> Within<T>(Task<T> task)
    {
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
        return await task;
    }

    public void Dispose() => _connection.Stop();
}
