using System.Configuration;

namespace AudioVisualizerCommonLib
{
    /// <summary>
    /// Where the settings service is, from the host program's appSettings: "uri" is its base address and
    /// "signalr_route" its SignalR path (the same keys as the visualizer program's). Without them, the example
    /// service host's defaults.
    /// </summary>
    internal static class ServiceSettings
    {
        public static readonly string BaseUri = ConfigurationManager.AppSettings["uri"] ?? "http://127.0.0.1:8731/";

        public static readonly string SignalRRoute = ConfigurationManager.AppSettings["signalr_route"] ?? "signalr";
    }
}
