/*
 * Wraps one SignalR HubConnection whose URL is the appSettings values uri and signalr_route joined
 * as strings; useDefaultUrl false stops the client appending its default /signalr path. Dispose
 * disposes the connection.
 */
using System;
using System.Configuration;
using Microsoft.AspNet.SignalR.Client;

namespace AudioVisualizerApp.SignalR
{
    public class HubConnectionHelper : IDisposable
    {
        public HubConnection Connection { get; set; }

        public HubConnectionHelper()
        {
            var baseUri = ConfigurationManager.AppSettings["uri"];
            var signalRRoute = ConfigurationManager.AppSettings["signalr_route"];
            this.Connection = new HubConnection(baseUri + signalRRoute, useDefaultUrl: false);
        }
        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
