using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using AudioVisualizerLib;
using Common.ChromaSDKLib;
using Common.Host;
using Common.Internal;
using Common.IxtelinCentral.Accounts;
using Common.IxtelinCentral.Updates;
using Common.Storage;
using Contract.Central;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;
using Microsoft.Win32;
using SimpleInjector;
using SimpleInjector.Diagnostics;
using SimpleInjector.Packaging;
using SystemEvents = Common.Host.SystemEvents;

namespace AudioVisualizerHost
{
    /// <summary>
    /// Does the host service's part for the settings service module: builds the container with the stand-ins of
    /// the host's services and the module's package, serves the Web API controllers and the SignalR hubs over
    /// HttpListener, signs the user in, and raises the host's events. One host runs at a time in a process.
    /// </summary>
    public static class ExampleHost
    {
        /// <summary>
        /// The account name that every sign-in passes to Accounts.Login.
        /// </summary>
        public const string User = "user";
        public const string Usage = "Type: notify <text> | pause | suspend | signout | signin | quit";

        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE by SetInstallDir, which stores the InstallDir value
        /// there.
        /// </summary>
        private const string AV_REG_KEY = @"SOFTWARE\Ixtelin\Synapse3\IxtelinAudioVisualizer";

        /// <summary>
        /// Static, so it outlives Stop; each Start gives it the new container, so hubs made after a
        /// restart come from that container.
        /// </summary>
        private static readonly ContainerHubActivator HubActivator = new ContainerHubActivator();
        private static readonly CancellationTokenSource HostShutdown = new CancellationTokenSource();
        /// <summary>
        /// Set by StartSignalR so that a second Start in the same process neither registers the
        /// resolvers again nor initialises the SignalR host twice.
        /// </summary>
        private static bool _signalRReady;

        private static HttpListener _listener;
        private static HttpMessageInvoker _webApi;
        /// <summary>
        /// A new source on each Start; each ListenerResponse is handed its token, and Stop cancels
        /// it before closing the listener.
        /// </summary>
        private static CancellationTokenSource _stopping;
        private static string _signalRRoute;
        private static ITextLogger _logger;
        private static Accounts _accounts;
        private static SystemEvents _systemEvents;
        private static ServiceStatusEvents _serviceStatus;
        private static ApplicationNotication _notification;

        public static Container Container { get; private set; }
        public static string BaseUrl { get; private set; }
        public static string SignalRUrl => BaseUrl + _signalRRoute;

        /// <summary>
        /// Starts serving and signs the user in. A null argument takes the App.config setting ("uri", "storage",
        /// "av_install_dir"), or its default when the process's config has none.
        /// </summary>
        /// <param name="baseUrl">Loopback URL ending in '/'.</param>
        /// <param name="storageFolder">Settings storage folder (relative: from the host's own folder).</param>
        /// <param name="installDir">The visualizer program's install folder (relative: from the repository root).</param>
        public static void Start(string baseUrl = null, string storageFolder = null, string installDir = null)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            BaseUrl = baseUrl ?? Setting("uri", "http://127.0.0.1:8731/");
            // "/signalr/" becomes "signalr", so the "/signalr/" prefix that Handle tests is
            // rebuilt from it with exactly one slash on each side.
            _signalRRoute = Setting("signalr_route", "signalr").Trim('/');
            string storage = Path.Combine(baseDir, storageFolder ?? Setting("storage", "settings"));
            // Path.Combine drops the repository root when the install folder is already rooted,
            // and GetFullPath resolves the ".." or "/" parts of a relative one.
            string install = Path.GetFullPath(Path.Combine(RepositoryRoot(baseDir), installDir ?? Setting("av_install_dir", "AudioVisualizerApp/bin")));

            // Made first because SetInstallDir logs through it and BuildContainer registers this
            // same instance.
            _logger = new TextLogger();
            SetInstallDir(install);
            // The container has to exist before the hub activator gets it and before the listener
            // starts, as requests can come in as soon as the listener is started.
            Container = BuildContainer(storage);
            HubActivator.Container = Container;
            StartSignalR();

            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("api", "api/{controller}/{action}");
            // Controllers are then resolved from the container, where BuildContainer registered
            // them as transient.
            config.Services.Replace(typeof(IHttpControllerActivator), new ContainerControllerActivator(Container));
            _webApi = new HttpMessageInvoker(new HttpServer(config));

            _stopping = new CancellationTokenSource();
            _listener = new HttpListener();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The accept loop is not awaited; it runs on the thread pool until the listener is
            // closed.
            Task.Run(() => Listen(_listener));
            _logger.Info($"ExampleHost: serving {BaseUrl}, settings in {storage}, visualizer from {install}.");

            // Last, so that the verified singletons and any connected AccountsHub clients see the
            // first login.
            SignIn();
        }

        public static void Stop()
        {
            // Cancelling before closing ends open SignalR responses first; the null checks let
            // Stop run before any Start, or twice.
            _stopping?.Cancel();
            _listener?.Close();
            _webApi?.Dispose();
            Container?.Dispose();
            _listener = null;
            _webApi = null;
            Container = null;
        }

        /// <summary>
        /// Raises the host event a typed line names; false for "quit".
        /// </summary>
        public static bool Command(string line)
        {
            // A count of 2 keeps the rest of the line whole: "notify hello world" gives "notify"
            // and "hello world", and a blank line gives one empty word, handled by the "" case.
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "notify":
                    // With no text after the word, the notification is raised with an empty
                    // string.
                    _notification.RaiseNotify(words.Length > 1 ? words[1] : "");
                    break;
                case "pause":
                    _serviceStatus.RaiseServiceStatusChanged(ServiceStatus.Paused);
                    break;
                case "suspend":
                    _systemEvents.RaisePowerStatusChanged(PowerModes.Suspend);
                    break;
                case "signout":
                    _accounts.Logout();
                    GlobalHost.ConnectionManager.GetHubContext<AccountsHub>().Clients.All.OnLogoutComplete(SynapseLogoutReason.UserRequested);
                    break;
                case "signin":
                    SignIn();
                    break;
                case "quit":
                    return false;
                case "":
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
            return true;
        }

        private static void SignIn()
        {
            _accounts.Login(User);
            GlobalHost.ConnectionManager.GetHubContext<AccountsHub>().Clients.All.OnLoginComplete(SynapseLoginResult.Success);
        }

        private static Container BuildContainer(string storage)
        {
            // Kept in static fields so that Command and SignIn can raise their events; a new set
            // is made on each build.
            _accounts = new Accounts();
            _systemEvents = new SystemEvents();
            _serviceStatus = new ServiceStatusEvents();
            _notification = new ApplicationNotication();

            var container = new Container();
            container.RegisterInstance(_logger);
            container.RegisterInstance(_accounts);
            container.RegisterInstance<IAccounts>(_accounts);
            container.RegisterInstance<IUpdates>(new Updates());
            container.RegisterInstance<IProcessExtensions>(new ProcessExtensions());
            container.RegisterInstance<ISystemEvents>(_systemEvents);
            container.RegisterInstance<IServiceStatus>(_serviceStatus);
            container.RegisterInstance<IChromaSDKManager>(new ChromaSDKManager());
            container.RegisterInstance<IApplicationNotication>(_notification);
            container.RegisterInstance(new Utility(_accounts, storage));
            container.RegisterInstance<IServerWriter>(new ServerWriter());
            container.RegisterPackages(new[] { typeof(AudioVisualizerPackage).Assembly });

            // Controllers and hubs are made per request or call, and Web API and SignalR dispose them.
            var served = new[] { typeof(AudioVisualizerPackage).Assembly, typeof(AccountsHub).Assembly }
                .SelectMany(a => a.GetExportedTypes())
                .Where(t => !t.IsAbstract && (typeof(ApiController).IsAssignableFrom(t) || typeof(IHub).IsAssignableFrom(t)));
            // Every concrete exported controller or hub type of the module's assembly and of this
            // one is registered here.
            foreach (Type type in served)
            {
                Registration registration = Lifestyle.Transient.CreateRegistration(type, container);
                // Without this suppression Verify would report a disposable transient and fail.
                registration.SuppressDiagnosticWarning(DiagnosticType.DisposableTransientComponent, "disposed by Web API and SignalR");
                container.AddRegistration(type, registration);
            }

            // Creates the singletons now, so that they follow the host's events from the first sign-in on.
            container.Verify();
            return container;
        }

        private static void StartSignalR()
        {
            if (_signalRReady)
                return;
            // DefaultProtectedData and the container-backed activator have to be registered before
            // InitializeHost.
            GlobalHost.DependencyResolver.Register(typeof(IProtectedData), () => new DefaultProtectedData());
            GlobalHost.DependencyResolver.Register(typeof(IHubActivator), () => HubActivator);
            GlobalHost.DependencyResolver.InitializeHost("AudioVisualizerHost", HostShutdown.Token);
            _signalRReady = true;
        }

        private static async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // When Stop closes the listener, GetContextAsync throws, and the loop returns
                    // instead of faulting.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Not awaited, so slow requests don't hold up accepting; the token is read from
                // _stopping when the request is dispatched.
                _ = Task.Run(() => Handle(context, _stopping.Token));
            }
        }

        private static async Task Handle(HttpListenerContext context, CancellationToken stopping)
        {
            try
            {
                string path = context.Request.Url.AbsolutePath;
                // Case-insensitive: "/SignalR/negotiate" goes to SignalR, while "/signalr" with no
                // trailing slash goes to Web API.
                if (path.StartsWith("/" + _signalRRoute + "/", StringComparison.OrdinalIgnoreCase))
                    await ServeSignalR(context, stopping);
                else
                    await ServeWebApi(context);
            }
            catch (Exception e)
            {
                // A failing request is logged and ends here; the listener loop keeps running.
                _logger.Error($"ExampleHost: {context.Request.HttpMethod} {context.Request.Url}: {e.Message}");
            }
            finally
            {
                // Close can throw once the listener is closed or the client is gone; that error is
                // dropped so it does not mask the logged one.
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private static async Task ServeSignalR(HttpListenerContext context, CancellationToken stopping)
        {
            var request = new ListenerRequest(context.Request);
            // A dispatcher per request, initialised from GlobalHost's resolver, so it uses the hub
            // activator registered in StartSignalR.
            var dispatcher = new HubDispatcher(new HubConfiguration());
            dispatcher.Initialize(GlobalHost.DependencyResolver);
            if (!dispatcher.Authorize(request))
            {
                context.Response.StatusCode = 403;
                return;
            }
            await dispatcher.ProcessRequest(new HostContext(request, new ListenerResponse(context.Response, stopping)));
        }

        private static async Task ServeWebApi(HttpListenerContext context)
        {
            HttpListenerRequest listenerRequest = context.Request;
            var request = new HttpRequestMessage(new HttpMethod(listenerRequest.HttpMethod), listenerRequest.Url);
            if (listenerRequest.HasEntityBody)
                request.Content = new StreamContent(listenerRequest.InputStream);
            foreach (string name in listenerRequest.Headers)
            {
                string[] values = listenerRequest.Headers.GetValues(name);
                // Headers such as Content-Type are refused by the request and belong to the
                // content, so they go there; without a body there is no content and they are
                // dropped.
                if (!request.Headers.TryAddWithoutValidation(name, values))
                    request.Content?.Headers.TryAddWithoutValidation(name, values);
            }

            using (HttpResponseMessage response = await _webApi.SendAsync(request, CancellationToken.None))
            {
                context.Response.StatusCode = (int)response.StatusCode;
                if (response.Content != null)
                {
                    // The body is read whole so that ContentLength64 can be set before any byte is
                    // written.
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    context.Response.ContentType = response.Content.Headers.ContentType?.ToString();
                    context.Response.ContentLength64 = body.Length;
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            }
        }

        /// <summary>
        /// Points the registry value that the module reads for the visualizer program's folder at this one.
        /// </summary>
        private static void SetInstallDir(string installDir)
        {
            try
            {
                // Writing under HKEY_LOCAL_MACHINE needs rights that the process may lack; the
                // catch turns that into a log line and Start goes on.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(AV_REG_KEY))
                    key.SetValue("InstallDir", installDir);
            }
            catch (Exception e)
            {
                _logger.Error($"ExampleHost: cannot set InstallDir ({e.Message}); MONO_REGISTRY_PATH can name a writable folder.");
            }
        }

        private static string Setting(string key, string fallback) => ConfigurationManager.AppSettings[key] ?? fallback;

        /// <summary>
        /// The nearest folder at or above <paramref name="dir"/> that holds AudioVisualizer.slnx, else dir.
        /// </summary>
        private static string RepositoryRoot(string dir)
        {
            // DirectoryInfo.Parent is null at the root of the drive, which ends the search.
            for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
            {
                if (File.Exists(Path.Combine(d.FullName, "AudioVisualizer.slnx")))
                    return d.FullName;
            }
            // With no marker file found, the host's own folder stands in as the root for relative
            // install folders.
            return dir;
        }
    }
}
