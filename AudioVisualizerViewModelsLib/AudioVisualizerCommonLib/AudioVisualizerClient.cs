/*
 * Talks to the settings service over HTTP. It offers one async read of the whole settings, and
 * blocking calls that read the preview status or store one section with a JSON PUT. Each of these
 * calls catches any exception, traces it and returns a fallback (null, Invalid or false), so its
 * caller sees no throw. The blocking calls run the request on a pool thread with Task.Run and wait
 * for it there, so a wait from the UI thread doesn't need that thread's context to finish.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Contract.AudioVisualizerLib;

namespace AudioVisualizerCommonLib
{
    /// <summary>
    /// The settings UI's client of the settings service's Web API (api/AudioVisualizer/{action}).
    /// </summary>
    public interface IAudioVisualizerClient
    {
        /// <summary>The whole settings object; null when the service can't be reached or fails.</summary>
        Task<AudioVisualizer> GetAudioVisualizer();

        /// <summary>The service's in-memory status of the visualizer program; Invalid when it can't be read.</summary>
        AVStatusEnum GetAudioVisualizerPreviewStatus();

        /// <summary>Each Set stores one section; true when the service stored it.</summary>
        bool Set(AVStatus status);
        bool Set(AVPlaybackDevice device);
        bool Set(AVPreview preview);
        bool Set(AVVisualization visualization);
        bool Set(AVBackground background);
        bool Set(AVProperties properties);
    }

    public class AudioVisualizerClient : IAudioVisualizerClient
    {
        private const string ROUTE = "api/AudioVisualizer/";
        /// <summary>
        /// A single HttpClient serves every call made through this instance.
        /// </summary>
        private readonly HttpClient client;

        public AudioVisualizerClient()
        {
            // Throws when BaseUri is not an absolute URI, because this line sits outside any
            // catch.
            client = new HttpClient { BaseAddress = new Uri(ServiceSettings.BaseUri) };
        }

        public async Task<AudioVisualizer> GetAudioVisualizer()
        {
            try
            {
                using (HttpResponseMessage response = await client.GetAsync(ROUTE + "get").ConfigureAwait(false))
                {
                    // A non-2xx status throws here, so it reaches the catch in the same way an
                    // unreachable service does.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsAsync<AudioVisualizer>().ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("AudioVisualizerClient: get failed: " + e.Message);
                return null;
            }
        }

        public AVStatusEnum GetAudioVisualizerPreviewStatus()
        {
            try
            {
                // GetAwaiter().GetResult() rethrows the task's own exception rather than an
                // AggregateException, so the trace shows the real message.
                return Task.Run(async () =>
                {
                    using (HttpResponseMessage response = await client.GetAsync(ROUTE + "getavstatusenum").ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsAsync<AVStatusEnum>().ConfigureAwait(false);
                    }
                }).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Trace.TraceError("AudioVisualizerClient: getavstatusenum failed: " + e.Message);
                return AVStatusEnum.Invalid;
            }
        }

        /// <summary>
        /// Each section has its own PUT action, and the overload is chosen by the static type of
        /// the argument.
        /// </summary>
        public bool Set(AVStatus status) => Put("putavstatus", status);

        public bool Set(AVPlaybackDevice device) => Put("putavplaybackdevice", device);

        public bool Set(AVPreview preview) => Put("putavpreview", preview);

        public bool Set(AVVisualization visualization) => Put("putavvisualization", visualization);

        public bool Set(AVBackground background) => Put("putavbackground", background);

        public bool Set(AVProperties properties) => Put("putavproperties", properties);

        private bool Put<T>(string action, T item)
        {
            try
            {
                return Task.Run(async () =>
                {
                    // Sends the item serialized as a JSON body to the action's route.
                    using (HttpResponseMessage response = await client.PutAsJsonAsync(ROUTE + action, item).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        // The result is the bool the service returns, so a 2xx answer of false
                        // still yields false.
                        return await response.Content.ReadAsAsync<bool>().ConfigureAwait(false);
                    }
                }).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                Trace.TraceError("AudioVisualizerClient: " + action + " failed: " + e.Message);
                return false;
            }
        }
    }
}
