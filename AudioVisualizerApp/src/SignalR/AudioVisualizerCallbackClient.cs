/*
 * Keeps an audio visualizer client in step with a server over two SignalR hub connections: one for
 * account events and the login token, one for visualizer settings. Each InitConnection method
 * builds a fresh connection, registers the server callbacks, starts it, and attaches a Closed
 * handler that loops calling the same Init method until it reconnects. Server pushes either
 * replace the whole AudioVisualizer object or overwrite one of its sections, and some raise
 * OnResetAnimation or OnPlaybackDeviceChanged. Outbound calls fetch and cache the login token,
 * hand preview bitmaps to the mapper, and report status changes. Start and Stop act only on
 * connections the Init methods have already created.
 */
using System.Drawing;
using System.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using AudioVisualizerMapperLib;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Contract.Central;
using Contract.AudioVisualizerLib;

namespace AudioVisualizerApp.SignalR
{

    public class AudioVisualizerCallbackClient : IHubClient
    {
        #region DeclarationRegion

        #region IxtelinHubs

        /// <summary>
        /// Each helper wraps one HubConnection and is replaced, after disposing the old one, on
        /// every Init call, including each reconnect attempt.
        /// </summary>
        private HubConnectionHelper _hubAccountsConn;
        private HubConnectionHelper _hubAVConn;
        /// <summary>
        /// Proxies are tied to the current connection and are recreated together with it in the
        /// Init methods.
        /// </summary>
        private IHubProxy _hubAccounts = null;
        private IHubProxy _hubAudioVisualizer = null;
        /// <summary>
        /// Created once in the constructor and used only by PreviewUpdated to write preview images.
        /// </summary>
        private AudioVisualizerMapper _mapper = null;

        #endregion IxtelinHubs

        /// <summary>
        /// Replaced whole by the full-settings callback; the section callbacks assign into whatever
        /// instance the last full update stored.
        /// </summary>
        public AudioVisualizer AudioVisualizer { get; set; }

        #endregion DeclarationRegion

        #region DelegateEvents

        /// <summary>
        /// Raised from the playback device callback after the new device is stored in
        /// AudioVisualizer.
        /// </summary>
        public event AVPlaybackDeviceChanged OnPlaybackDeviceChanged;
        /// <summary>
        /// Raised only after background or visualization updates; preview, properties and status
        /// updates do not raise it.
        /// </summary>
        public event ResetAnimation OnResetAnimation;

        #endregion DelegateEvents

        #region Constructor
        /// <summary>
        /// Login token cache: filled by GetIxtelinUserLoginToken when the hub returns a non-empty
        /// token, and cleared by both the login and logout callbacks.
        /// </summary>
        string _token = string.Empty;
        public AudioVisualizerCallbackClient()
        {
            _mapper = new AudioVisualizerMapper();
            
        }
        #endregion Constructor

        #region ConnectionRegion

        /// <summary>
        /// Builds a new connection and proxy on every call, so handlers must be registered before
        /// Start for the hub to deliver them; the previous connection is disposed. Returns false if
        /// the connection does not reach Connected.
        /// </summary>
        public async Task<bool> InitConnectionAccountsHub()
        {
            // The reconnect loop calls this method, so each attempt discards the previous
            // connection before building a new one.
            _hubAccountsConn?.Dispose();
            _hubAccountsConn = new HubConnectionHelper();
            _hubAccounts = _hubAccountsConn.Connection.CreateHubProxy("AccountsHub");

            _hubAccounts.On<SynapseLoginResult>("OnLoginComplete", args => _OnLoginComplete(args));
            _hubAccounts.On<SynapseLogoutReason>("OnLogoutComplete", args => _OnLogoutComplete(args));

            // A newly built HubConnection is Disconnected, so Start runs here; if Start throws,
            // the exception leaves this method to the caller.
            if (_hubAccountsConn != null && _hubAccountsConn.Connection.State == ConnectionState.Disconnected)
            {
                await _hubAccountsConn.Connection.Start();
            }

            // setup disconnect monitor.
            if (_hubAccountsConn != null && _hubAccountsConn.Connection.State == ConnectionState.Connected)
            {
                // The Closed handler is attached only after a successful connect, so a failed
                // attempt leaves no handler behind and the retry loop keeps going instead.
                _hubAccountsConn.Connection.Closed += Connection_ClosedAccountsHub;
                _hubAccountsConn.Connection.StateChanged += Connection_StateChangedAccountsHub;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same steps as InitConnectionAccountsHub for the visualizer hub, with the same true or
        /// false result.
        /// </summary>
        public async Task<bool> InitConnectionAVHub()
        {
            _hubAVConn?.Dispose();
            _hubAVConn = new HubConnectionHelper();
            _hubAudioVisualizer = _hubAVConn.Connection.CreateHubProxy("AudioVisualizerHub");

            // Register our methods to the hub.
            _hubAudioVisualizer.On<AudioVisualizer>("OnAudioVisualizerSettingsUpdatedAll", args => _OnAudioVisualizerSettingsUpdatedAll(args));
            // Each section callback overwrites one property of AudioVisualizer rather than
            // replacing the whole object.
            _hubAudioVisualizer.On<AVBackground>("OnAudioVisualizerSettingsUpdatedBackground", args => _OnAudioVisualizerSettingsUpdatedBackground(args));
            _hubAudioVisualizer.On<AVPreview>("OnAudioVisualizerSettingsUpdatedPreview", args => _OnAudioVisualizerSettingsUpdatedPreview(args));
            _hubAudioVisualizer.On<AVProperties>("OnAudioVisualizerSettingsUpdatedProperties", args => _OnAudioVisualizerSettingsUpdatedProperties(args));
            _hubAudioVisualizer.On<AVStatus>("OnAudioVisualizerSettingsUpdatedStatus", args => _OnAudioVisualizerSettingsUpdatedStatus(args));
            _hubAudioVisualizer.On<AVVisualization>("OnAudioVisualizerSettingsUpdatedVisualization", args => _OnAudioVisualizerSettingsUpdatedVisualization(args));
            _hubAudioVisualizer.On<AVPlaybackDevice>("OnAudioVisualizerSettingsUpdatedPlaybackDevice", args => _OnAudioVisualizerSettingsUpdatedPlaybackDevice(args));

            if (_hubAVConn != null && _hubAVConn.Connection.State == ConnectionState.Disconnected)
            {
                await _hubAVConn.Connection.Start();
            }

            // setup disconnect monitor.
            if (_hubAVConn != null && _hubAVConn.Connection.State == ConnectionState.Connected)
            {
                // As for the accounts hub, attaching here lets a later drop of this new connection
                // restart the AV retry loop.
                _hubAVConn.Connection.Closed += Connection_ClosedAVHub;
                _hubAVConn.Connection.StateChanged += Connection_StateChangedAVHub;

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion ConnectionRegion

        #region DelegateRegion

        #region HubConnectionStateHandlers

        /// <summary>
        /// Called when a Connection Is Closed, typically happens when your server closes for some reason (update or crash, any reason these hubs will disconnect).
        /// </summary>
        private async void Connection_ClosedAccountsHub()
        {
            // Retries until a new connection comes up. An attempt whose Start throws, as it does
            // while the server is unreachable, is traced and tried again.
            try
            {
                // Loops until an Init call returns true; a false return or an exception both lead
                // to another attempt.
                var isConnected = false;
                while (isConnected == false)
                {
                    Trace.TraceInformation("Connection_ClosedAccountsHub: Disconnected, retrying to reconnect...");
                    // Blocks the calling thread for 500 ms before every attempt, the first one
                    // included.
                    Thread.Sleep(500);
                    try
                    {
                        // A successful Init also subscribes this handler on the new connection, so
                        // the next close starts a new loop for it.
                        isConnected = await InitConnectionAccountsHub();
                    }
                    catch (System.Exception ex)
                    {
                        Trace.TraceError(string.Format("Connection_ClosedAccountsHub: reconnect failed {0}", ex.Message));
                    }

                    if (isConnected)
                    {
                        Trace.TraceInformation("Connection_ClosedAccountsHub: Reconnected");
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The outer catch keeps any exception from leaving this async void handler, where
                // no caller could catch it.
                Trace.TraceError(string.Format("DeviceDetectionClient: exception occurred {0}", ex.Message));
            }
        }

        /// <summary>
        /// Retry loop for the visualizer hub, the same as Connection_ClosedAccountsHub but driving
        /// InitConnectionAVHub.
        /// </summary>
        private async void Connection_ClosedAVHub()
        {
            try
            {
                var isConnected = false;
                while (isConnected == false)
                {
                    Trace.TraceInformation("Connection_ClosedAVHub: Disconnected, retrying to reconnect...");
                    Thread.Sleep(500);
                    try
                    {
                        isConnected = await InitConnectionAVHub();
                    }
                    catch (System.Exception ex)
                    {
                        Trace.TraceError(string.Format("Connection_ClosedAVHub: reconnect failed {0}", ex.Message));
                    }

                    if (isConnected)
                    {
                        Trace.TraceInformation("Connection_ClosedAVHub: Reconnected");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Trace.TraceError(string.Format("DeviceDetectionClient: exception occurred {0}", ex.Message));
            }
        }

        /// <summary>
        /// Called when the connection state changes from old to new.
        /// </summary>
        /// <param name="change">State Change</param>
        private void Connection_StateChangedAccountsHub(StateChange change)
        {
            // State changes are only traced; reconnecting is handled by the Closed handlers.
            Trace.TraceInformation(string.Format("Connection_StateChangedAccountsHub: old {0} new {1}", change.OldState, change.NewState));
        }

        private void Connection_StateChangedAVHub(StateChange change)
        {
            Trace.TraceInformation(string.Format("Connection_StateChangedAVHub: old {0} new {1}", change.OldState, change.NewState));
        }

        #endregion HubConnectionStateHandlers

        #region HubFeedbackFunctionHandlers

        /// <summary>
        /// A full update swaps in the received object and raises no event.
        /// </summary>
        private void _OnAudioVisualizerSettingsUpdatedAll(AudioVisualizer args)
        {
            if (args == null)
                return;

            this.AudioVisualizer = args;
        }
        /// <summary>
        /// A new background is stored first and then listeners are told to reset the animation.
        /// </summary>
        private void _OnAudioVisualizerSettingsUpdatedBackground(AVBackground args)
        {
            if (args == null)
                return;

            AudioVisualizer.Background = args;
            OnResetAnimation?.Invoke();

        }
        /// <summary>
        /// Preview, properties and status updates are stored without notifying anyone.
        /// </summary>
        private void _OnAudioVisualizerSettingsUpdatedPreview(AVPreview args)
        {
            if (args == null)
                return;

            AudioVisualizer.Preview = args;
        }
        private void _OnAudioVisualizerSettingsUpdatedProperties(AVProperties args)
        {
            if (args == null)
                return;

            AudioVisualizer.Properties = args;
        }
        private void _OnAudioVisualizerSettingsUpdatedStatus(AVStatus args)
        {
            if (args == null)
                return;

            AudioVisualizer.Status = args;
        }
        private void _OnAudioVisualizerSettingsUpdatedVisualization(AVVisualization args)
        {
            if (args == null)
                return;

            // Like the background update, a new visualization is stored before OnResetAnimation is
            // raised.
            AudioVisualizer.Visualization = args;
            OnResetAnimation?.Invoke();
        }
        private void _OnAudioVisualizerSettingsUpdatedPlaybackDevice(AVPlaybackDevice args)
        {
            if (args == null)
                return;
            
            AudioVisualizer.Device = args;
            // Listeners receive the same device object that was just stored.
            OnPlaybackDeviceChanged?.Invoke(args);
        }
        /// <summary>
        /// Both login and logout clear the cached token, so the next GetIxtelinUserLoginToken call
        /// asks the hub again.
        /// </summary>
        private void _OnLoginComplete(SynapseLoginResult args)
        {
            _token = string.Empty;
        }
        private void _OnLogoutComplete(SynapseLogoutReason args)
        {
            _token = string.Empty;
        }
        #endregion HubFeedbackFunctionHandlers

        #region HubHelpers

        /// <summary>
        /// Starting the Hub event listener (this should start both Accounts and Audio Visualizer Hub)
        /// </summary>
        public async Task<bool> Start()
        {
            // Starts only connections already created and Disconnected, and watches them for a
            // close again; returns true only when both are Connected. Any exception yields false.
            bool bSuccess = false;
            try
            {
                if(_hubAccountsConn != null && _hubAccountsConn.Connection.State == ConnectionState.Disconnected)
                {
                    await _hubAccountsConn.Connection.Start();
                    // Removing before adding means repeated Start calls leave this handler
                    // subscribed once instead of stacking copies.
                    _hubAccountsConn.Connection.Closed -= Connection_ClosedAccountsHub;
                    _hubAccountsConn.Connection.Closed += Connection_ClosedAccountsHub;
                }
                if (_hubAVConn != null && _hubAVConn.Connection.State == ConnectionState.Disconnected)
                {
                    await _hubAVConn.Connection.Start();
                    _hubAVConn.Connection.Closed -= Connection_ClosedAVHub;
                    _hubAVConn.Connection.Closed += Connection_ClosedAVHub;
                }
                // Both must be Connected; for example, accounts Connected and the AV hub still
                // Connecting gives false.
                if (_hubAccountsConn != null && _hubAccountsConn.Connection.State == ConnectionState.Connected
                    && _hubAVConn != null && _hubAVConn.Connection.State == ConnectionState.Connected)
                {
                    bSuccess = true;
                }
            }
            catch (System.Exception)
            {
            }

            return bSuccess;
        }

        /// <summary>
        /// Stopping the Hub event listener (this should stop both Accounts and Audio Visualizer Hub)
        /// </summary>
        public bool Stop()
        {
            // Stops both hubs, without the reconnect that a close starts otherwise; if either
            // connection was never created the call ends in the catch and returns false.
            bool bSuccess = false;
            try
            {
                _hubAccountsConn.Connection.Closed -= Connection_ClosedAccountsHub;
                // The accounts hub is stopped first, so when only the AV connection is missing the
                // accounts hub is already stopped when false is returned.
                _hubAccountsConn.Connection.Stop();
                _hubAVConn.Connection.Closed -= Connection_ClosedAVHub;
                _hubAVConn.Connection.Stop();
                bSuccess = true;
            }
            catch (System.Exception)
            {
            }
            return bSuccess;
        }

        /// <summary>
        /// Returns the cached token if set; otherwise, when the accounts hub is Connected, asks it
        /// for the user and caches a non-empty token. Returns an empty string when not connected or
        /// on any exception.
        /// </summary>
        public string GetIxtelinUserLoginToken()
        {
            try
            {
                var retToken = string.Empty;
                if (!string.IsNullOrEmpty(_token))
                {
                    return _token;
                }
                else if (_hubAccounts != null && _hubAccountsConn != null && _hubAccountsConn?.Connection?.State == ConnectionState.Connected)
                {
                    // Result blocks until the hub replies; a failed call surfaces as an exception
                    // and ends in the catch, which returns an empty string.
                    var user = _hubAccounts?.Invoke<IxtelinUserInfo>("GetIxtelinUser").Result;
                    if (!string.IsNullOrEmpty(user.Token))
                    {
                        _token = user.Token;
                    }
                    // The hub's token is returned as received even when empty, but only a
                    // non-empty one is cached.
                    retToken = user.Token;
                }
                return retToken;
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Encodes the bitmap as BMP bytes and writes them through the mapper; returns false when
        /// the AV hub is not Connected or when encoding or writing throws.
        /// </summary>
        public bool PreviewUpdated(System.Drawing.Bitmap newImage)
        {
            if (_hubAVConn?.Connection?.State != ConnectionState.Connected)
            {
                return false;
            }

            var result = false;
            try
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    // BMP output is uncompressed, so the byte array grows with width times height
                    // of the image.
                    newImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                    var byteData = ms.ToArray();
                    var item = new PreviewImage() { ByteArrayImage = byteData };
                    // The image goes to the mapper, not to the hub; the connection check above
                    // only decides whether it is written.
                    _mapper.Write(item);
                    result = true;
                }
            }
            catch (System.Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Sends the new status to the visualizer hub; returns true once the server call completes,
        /// false when not Connected or when the call throws.
        /// </summary>
        public async Task<bool> AudioVisualizerStatusChanged(AVStatusEnum status)
        {
            if (_hubAVConn?.Connection?.State != ConnectionState.Connected)
            {
                return false;
            }
            try
            {
                await _hubAudioVisualizer?.Invoke("AudioVisualizerStatusChanged", status);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #endregion HubHelpers

        #endregion DelegateRegion
    }
}
