/*
 * Adapts HttpListener requests and responses to SignalR's IRequest and IResponse, and resolves
 * SignalR hubs and Web API controllers from a SimpleInjector container. ListenerRequest exposes
 * the listener's query, headers and cookies through NameValues wrappers, and parses the posted
 * form once, caching the resulting task. ListenerResponse switches to chunked sending when it is
 * built and writes straight to the listener's output stream. ContainerHubActivator reads its
 * settable Container on each Create, so the container must be assigned before the first hub is
 * made.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;
using SimpleInjector;
using Cookie = Microsoft.AspNet.SignalR.Cookie;

namespace AudioVisualizerHost
{
    /// <summary>
    /// A SignalR request over an HttpListener request.
    /// </summary>
    internal class ListenerRequest : IRequest
    {
        private readonly HttpListenerRequest _request;
        private readonly Lazy<Task<INameValueCollection>> _form;

        public ListenerRequest(HttpListenerRequest request)
        {
            _request = request;
            // SignalR reads the form more than once, and the body can be read only once.
            _form = new Lazy<Task<INameValueCollection>>(ReadFormOnce);
        }

        public Uri Url => _request.Url;
        public string LocalPath => _request.Url.LocalPath;
        /// <summary>
        /// A new wrapper is built on each access, over the listener's own collection.
        /// </summary>
        public INameValueCollection QueryString => new NameValues(_request.QueryString);
        public INameValueCollection Headers => new NameValues(_request.Headers);
        /// <summary>
        /// Cookies sharing a name are grouped and only the first value is kept: cookies "a"="1" and
        /// "a"="2" give the single entry "a" → "1".
        /// </summary>
        public IDictionary<string, Cookie> Cookies => _request.Cookies.Cast<System.Net.Cookie>()
            .GroupBy(c => c.Name).ToDictionary(g => g.Key, g => new Cookie(g.Key, g.First().Value));
        /// <summary>
        /// No principal is ever attached to a request.
        /// </summary>
        public IPrincipal User => null;
        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();

        public Task<INameValueCollection> ReadForm() => _form.Value;

        private async Task<INameValueCollection> ReadFormOnce()
        {
            string body;
            using (var reader = new StreamReader(_request.InputStream, _request.ContentEncoding))
                body = await reader.ReadToEndAsync();
            // Not System.Web's HttpUtility: under Mono its first use switches the process over to the web
            // configuration, after which ConfigurationManager.AppSettings reads empty.
            var form = new NameValueCollection();
            // Empty segments are dropped, and only the first '=' splits a pair. For example,
            // "x=a=b&&y" gives x → "a=b" and y → "".
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                form.Add(WebUtility.UrlDecode(parts[0]), parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : "");
            }
            return new NameValues(form);
        }
    }

    /// <summary>
    /// A SignalR response over an HttpListener response, sent in chunks as SignalR writes it.
    /// </summary>
    internal class ListenerResponse : IResponse
    {
        private readonly HttpListenerResponse _response;

        public ListenerResponse(HttpListenerResponse response, CancellationToken cancellationToken)
        {
            _response = response;
            // Set before anything is written, so the response can stream without a known length.
            _response.SendChunked = true;
            CancellationToken = cancellationToken;
        }

        public CancellationToken CancellationToken { get; }

        public int StatusCode
        {
            get => _response.StatusCode;
            set => _response.StatusCode = value;
        }

        public string ContentType
        {
            get => _response.ContentType;
            set => _response.ContentType = value;
        }

        /// <summary>
        /// Writes synchronously, so the caller waits until the listener stream accepts the bytes.
        /// </summary>
        public void Write(ArraySegment<byte> data) => _response.OutputStream.Write(data.Array, data.Offset, data.Count);

        public Task Flush()
        {
            // The flush completes before the already-finished task is returned.
            _response.OutputStream.Flush();
            return Task.CompletedTask;
        }
    }

    internal class NameValues : INameValueCollection
    {
        private readonly NameValueCollection _values;

        public NameValues(NameValueCollection values)
        {
            _values = values;
        }

        /// <summary>
        /// A missing key gives null. A key added more than once gives its values joined with
        /// commas, as NameValueCollection's indexer does.
        /// </summary>
        public string this[string key] => _values[key];
        public string Get(string key) => _values[key];
        public IEnumerable<string> GetValues(string key) => _values.GetValues(key);

        /// <summary>
        /// Yields one pair per distinct key, with repeated values joined in the same way as the
        /// indexer.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() =>
            _values.AllKeys.Select(k => new KeyValuePair<string, string>(k, _values[k])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Makes hubs from the running host's container (SignalR keeps one activator for the process).
    /// </summary>
    internal class ContainerHubActivator : IHubActivator
    {
        public Container Container { get; set; }

        /// <summary>
        /// The hub type from the descriptor is resolved from the container, so hub dependencies
        /// come from its registrations.
        /// </summary>
        public IHub Create(HubDescriptor descriptor) => (IHub)Container.GetInstance(descriptor.HubType);
    }

    internal class ContainerControllerActivator : IHttpControllerActivator
    {
        private readonly Container _container;

        public ContainerControllerActivator(Container container)
        {
            _container = container;
        }

        /// <summary>
        /// The controller type is resolved from the container passed in at construction.
        /// </summary>
        public IHttpController Create(HttpRequestMessage request, HttpControllerDescriptor controllerDescriptor, Type controllerType) =>
            (IHttpController)_container.GetInstance(controllerType);
    }
}
