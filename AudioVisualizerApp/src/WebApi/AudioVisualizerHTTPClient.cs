using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using AudioVisualizerApp.SignalR;
using Contract.AudioVisualizerLib;
using Newtonsoft.Json;

namespace AudioVisualizerApp.WebApi
{
    /// <summary>
    /// Reads the visualizer settings from the service's Web API, sending the signed-in user's token
    /// that the callback client holds.
    /// </summary>
    public class AudioVisualizerHTTPClient
    {
        private readonly AudioVisualizerCallbackClient _callbackClient;

        public AudioVisualizerHTTPClient(AudioVisualizerCallbackClient callbackClient)
        {
            _callbackClient = callbackClient;
        }

        /// <summary>
        /// Blocks until the service answers; null when it can't be reached or fails.
        /// </summary>
        public AudioVisualizer GetAudioVisualizer()
        {
            try
            {
                using (var client = new WebClient())
                {
                    var token = _callbackClient?.GetIxtelinUserLoginToken();
                    if (!string.IsNullOrEmpty(token))
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + token;

                    var json = client.DownloadString(ConfigurationManager.AppSettings["uri"] + "api/AudioVisualizer/get");
                    return JsonConvert.DeserializeObject<AudioVisualizer>(json);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("AudioVisualizerHTTPClient: get failed {0}", ex.Message));
                return null;
            }
        }
    }
}
