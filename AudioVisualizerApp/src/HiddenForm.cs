/*
 * Runs an invisible window that drives an audio visualizer. On load it connects a SignalR client,
 * reads timer intervals from app settings, fetches the visualizer settings over HTTP, and then
 * re-checks on every AppsTimer tick whether rendering should run. Rendering uses three WinForms
 * timers (render, SDK, preview) that Start and Stop switch together, and both methods report the
 * new status to the service. Audio endpoint notifications and the hub's device event only set
 * flags, and AppsTimer_Tick acts on those flags. The Running and Updating flags gate the start,
 * stop, evaluate and tick paths, so that work is skipped while a device switch is in progress or
 * when nothing is running.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AudioVisualizerWrapperLib;
using Contract.AudioVisualizerLib;
using AudioVisualizerApp.SignalR;
using AudioVisualizerApp.WebApi;
using System.Threading.Tasks;
using System.Configuration;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Microsoft.Win32;

namespace AudioVisualizerApp
{
    public partial class HiddenForm : Form, IMMNotificationClient
    {
        #region Locals

        /// <summary>
        /// Wrapper that captures audio and draws frames. Every call goes through ?., so a null
        /// field makes each call a no-op.
        /// </summary>
        private AudioVisualizerWrapper _audioVisualizer;
        private AudioVisualizerCallbackClient _signalRClient;
        private AudioVisualizerHTTPClient _httpClient;
        /// <summary>
        /// Enumerator on which the constructor registers this form for audio endpoint
        /// notifications.
        /// </summary>
        private MMDeviceEnumerator _deviceEnum;

        /// <summary>
        /// Static, so it is shared by all HiddenForm instances. It serialises device switches in
        /// OnPlaybackDeviceChanged.
        /// </summary>
        private static readonly object _lock = new object();

        #endregion

        #region Proprties

        /// <summary>
        /// Settings object held by the SignalR client. It is usable only after HiddenForm_Load has
        /// created _signalRClient, because before that the getter dereferences null.
        /// </summary>
        private AudioVisualizer AudioVisualizer
        {
            get => _signalRClient.AudioVisualizer;
            set => _signalRClient.AudioVisualizer = value;
        }

        /// <summary>
        /// Last preview bitmap handed to the SignalR client. It is kept until the next one arrives
        /// and is then disposed.
        /// </summary>
        private Bitmap OldImage { get; set; }
        /// <summary>
        /// Set only while ChangeAudioDevice runs. Ticks, Start and EvaluateAppsRunningInBG return
        /// early while it is true.
        /// </summary>
        private bool Updating { get; set; }
        private bool Running { get; set; }
        /// <summary>
        /// Set by notification callbacks and cleared by AppsTimer_Tick once it has acted on them.
        /// </summary>
        private bool DeviceUpdated { get; set; }
        private bool DeviceRemoveOrAdded { get; set; }

        #endregion

        #region Constructor

        public HiddenForm()
        {
            InitializeComponent();
            _audioVisualizer = new AudioVisualizerWrapper();
            _deviceEnum = new MMDeviceEnumerator();
            _deviceEnum.RegisterEndpointNotificationCallback(this);
            SystemEvents.PowerModeChanged += OnPowerChange;
        }

        #endregion

        #region Events

        /// <summary>
        /// Suspend exits the application and Resume does nothing.
        /// </summary>
        private void OnPowerChange(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    break;
                case PowerModes.Suspend:
                    Application.Exit();
                    break;
            }
        }

        /// <summary>
        /// Resets the animation only when the effect or background name contains SPECTRUM, compared
        /// via ToUpper. For example, "SpectrumBars" becomes "SPECTRUMBARS", which matches.
        /// </summary>
        private void OnResetAnimation()
        {
            if (AudioVisualizer == null) return;

            var spectrumEffect = AudioVisualizer.Visualization.ActiveEffect.ToUpper().Contains("SPECTRUM");
            var spectrumBackground = AudioVisualizer.Background.ActiveBackground.ToUpper().Contains("SPECTRUM");

            if (spectrumEffect || spectrumBackground)
            {
                _audioVisualizer?.ResetAnimation(1770);
            }
        }

        /// <summary>
        /// Switches capture to the device named in the settings. Updating is raised inside the
        /// lock, so render, SDK and preview ticks skip while the switch runs.
        /// </summary>
        private void OnPlaybackDeviceChanged(AVPlaybackDevice device)
        {
            if (device == null) return;
            if (!Running) return;

            lock (_lock)
            {
                Updating = true;
                _audioVisualizer?.ChangeAudioDevice(device.ActivePlaybackDevice);
                Updating = false;
            }
            return;
        }

        /// <summary>
        /// Only records the change, and only when running. The switch itself happens on the next
        /// AppsTimer tick.
        /// </summary>
        private void OnPlaybackDeviceChangedStatus(AVPlaybackDevice device)
        {
            if (!Running) return;

            DeviceUpdated = true;
            return;
        }

        #endregion

        #region Protected Methods

        protected override void OnLoad(EventArgs e)
        {
            // Hidden before base.OnLoad raises Load, so the window does not appear while
            // HiddenForm_Load awaits its connections.
            Visible = false;
            Opacity = 0;
            base.OnLoad(e);
        }

        #endregion

        #region Private Methods

        private async void HiddenForm_Load(object sender, EventArgs e)
        {
            //Init SignalR Client and Connect
            _signalRClient = new AudioVisualizerCallbackClient();
            // Both hubs are connected and the handlers attached before Start, so no callback can
            // arrive without a handler.
            await _signalRClient.InitConnectionAccountsHub();
            await _signalRClient.InitConnectionAVHub();
            _signalRClient.OnPlaybackDeviceChanged += OnPlaybackDeviceChangedStatus;
            _signalRClient.OnResetAnimation += OnResetAnimation;

            //Init HTTP Client
            _httpClient = new AudioVisualizerHTTPClient(_signalRClient);

            //Set the Visualizer Update Interval.
            var render = 0;
            // A missing or non-numeric setting falls back to its default: render 15 ms, chromasdk
            // 40 ms, preview 60 ms, apps 2000 ms. A parsed value below 1 makes the Interval setter
            // throw.
            if (!int.TryParse(ConfigurationManager.AppSettings["render"], out render)) render = 15;

            var sdk = 0;
            if (!int.TryParse(ConfigurationManager.AppSettings["chromasdk"], out sdk)) sdk = 40;

            var preview = 0;
            if (!int.TryParse(ConfigurationManager.AppSettings["preview"], out preview)) preview = 60;

            var apps = 0;
            if (!int.TryParse(ConfigurationManager.AppSettings["apps"], out apps)) apps = 2000;

            RenderTimer.Interval = render;
            SDKTimer.Interval = sdk;
            PreviewTimer.Interval = preview;
            AppsTimer.Interval = apps;

            //Request the Visualizer data from the Central Service
            await _signalRClient.Start();
            // Idle is reported before the settings are fetched, so CheckAppState starts from a
            // known status.
            await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVIdle);
            AudioVisualizer = _httpClient.GetAudioVisualizer();

            await CheckAppState();
            AppsTimer.Start();
            AppsTimer.Enabled = true;
        }

        /// <summary>
        /// Dispatches on the stored state. Disable stops, enable starts, and idle leaves the choice
        /// to whether listed applications are running. Any other value, or null settings, does
        /// nothing.
        /// </summary>
        private async Task CheckAppState()
        {
            if (AudioVisualizer != null)
            {
                switch (AudioVisualizer.Status.State)
                {
                    case (uint)AVStatusEnum.AVDisable:
                        await Stop();
                        break;
                    case (uint)AVStatusEnum.AVEnable:
                        await Start();
                        break;
                    case (uint)AVStatusEnum.AVIdle:
                        await EvaluateAppsRunningInBG();
                        break;
                    default: break;
                }
            }
            return;
        }

        /// <summary>
        /// In idle state, rendering runs while any listed application has a process and stops when
        /// none do.
        /// </summary>
        private async Task<bool> EvaluateAppsRunningInBG()
        {
            if (AudioVisualizer == null || Updating) return false;

            if (AudioVisualizer.Status != null && AudioVisualizer.Status.State != (uint)AVStatusEnum.AVIdle) return false;
            var apps = AudioVisualizer.Status.Applications;
            if (apps == null) return false;

            var found = false;

            foreach (var app in apps)
            {
                // Reduces each entry to a bare process name, for example "C:\\Games\\game.exe"
                // becomes "game", which is the form GetProcessesByName expects.
                var name = System.IO.Path.GetFileNameWithoutExtension(app);
                if (Process.GetProcessesByName(name).Length > 0)
                {
                    found = true;
                    break;
                }
            }

            // Found and running, or neither, means nothing to do. Found alone starts, and running
            // alone stops.
            if (found && Running) return true;
            if (!found && !Running) return true;
            if (found) return await Start();
            return await Stop();
        }

        /// <summary>
        /// Refuses a second start or a start during a device switch. The wrapper is stopped before
        /// the device from the settings is selected, and Running is set before the await, so ticks
        /// see it at once.
        /// </summary>
        private async Task<bool> Start()
        {
            if (AudioVisualizer == null || Updating || Running) return false;
            StartTimers();
            _audioVisualizer?.Stop();
            _audioVisualizer?.ChangeAudioDevice(AudioVisualizer.Device.ActivePlaybackDevice);
            Running = true;
            return await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVEnable);
        }

        private async Task<bool> Stop()
        {
            // Returns false when not running, so repeated stops do not resend idle.
            if (!Running) return false;
            StopTimers();
            _audioVisualizer?.Stop();
            Running = false;
            return await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVIdle);
        }

        private void StartTimers()
        {
            // For a WinForms Timer, Start() and Enabled = true have the same effect.
            RenderTimer.Start();
            SDKTimer.Start();
            PreviewTimer.Start();
            RenderTimer.Enabled = true;
            SDKTimer.Enabled = true;
            PreviewTimer.Enabled = true;
        }

        private void StopTimers()
        {
            RenderTimer.Enabled = false;
            SDKTimer.Enabled = false;
            PreviewTimer.Enabled = false;
            RenderTimer.Stop();
            SDKTimer.Stop();
            PreviewTimer.Stop();
        }

        /// <summary>
        /// Manual buttons bypass the Running flag and the guards in Start and Stop. This one
        /// selects a fixed device by name.
        /// </summary>
        private async void btnStart_Click(object sender, EventArgs e)
        {
            StartTimers();
            _audioVisualizer?.ChangeAudioDevice("Speakers (Realtek High Definition Audio)");
            await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVEnable);
        }

        private async void btnStop_Click(object sender, EventArgs e)
        {
            StopTimers();
            _audioVisualizer?.Stop();
            await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVIdle);
        }

        private void Render_Tick(object sender, EventArgs e)
        {
            if (AudioVisualizer == null || Updating) return;

            // Decay d is mapped to |10−d|, with 0 turned into 1, then multiplied by 10. For
            // example, 3 gives 7 and then 70, 10 gives 0, then 1, then 10, and 12 gives 2 and then
            // 20.
            var decay = (int)AudioVisualizer.Properties.Decay;
            decay = 10 - decay;
            decay = Math.Abs(decay);
            decay = decay == 0 ? 1 : decay;

            // Scale is truncated to int before being multiplied by 300, so 1.5 gives 300.
            _audioVisualizer?.Update(decay * 10, 8, (int)AudioVisualizer.Properties.Scale * 300);

            // A reactive background is drawn at full brightness 100, and the configured brightness
            // is ignored.
            _audioVisualizer?.DrawBackground(AudioVisualizer.Background.ActiveBackground, (int)(AudioVisualizer.Background.Reactive ? 100 : AudioVisualizer.Background.Brightness), AudioVisualizer.Background.ColorStops, AudioVisualizer.Background.Color);
            _audioVisualizer?.DrawForeground(AudioVisualizer.Visualization.ActiveEffect, (int)AudioVisualizer.Visualization.Brightness, AudioVisualizer.Visualization.ColorStops, AudioVisualizer.Visualization.Color);

            _audioVisualizer?.Render(AudioVisualizer.Background.Reactive);
        }

        private async void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Reports idle on closing, with the same steps as the Stop button.
            StopTimers();
            _audioVisualizer?.Stop();
            await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVIdle);
        }

        private void SDKTimer_Tick(object sender, EventArgs e)
        {
            if (AudioVisualizer == null || Updating) return;
            _audioVisualizer?.Apply();
        }

        private void PreviewTimer_Tick(object sender, EventArgs e)
        {
            if (AudioVisualizer == null || Updating) return;
            // Skipped while the preview state is disabled, so no frames are captured for it.
            if (AudioVisualizer.Preview.State == (uint)AVStatusEnum.AVDisable) return;

            // Ticks are suspended while a preview is captured and sent, and resume also when no
            // image came.
            PreviewTimer.Enabled = false;
            var image = _audioVisualizer?.Preview();
            if (image == null)
            {
                PreviewTimer.Enabled = true;
                return;
            }

            _signalRClient.PreviewUpdated(image);
            // The previous bitmap is disposed only after the new one has been handed off. On the
            // first preview there is nothing to dispose.
            var old = OldImage;
            OldImage = image;
            old?.Dispose();
            PreviewTimer.Enabled = true;
        }

        private async void AppsTimer_Tick(object sender, EventArgs e)
        {
            // Disabled for the whole async body, so ticks cannot overlap across the awaits.
            AppsTimer.Enabled = false;
            if (DeviceRemoveOrAdded)
            {
                // A device added, removed or changing state reports disable before the device
                // switch and the state check that follow.
                await _signalRClient.AudioVisualizerStatusChanged(AVStatusEnum.AVDisable);
                DeviceRemoveOrAdded = false;
            }
            if (DeviceUpdated)
            {
                // AudioVisualizer may be null here, and OnPlaybackDeviceChanged returns on null.
                OnPlaybackDeviceChanged(AudioVisualizer?.Device);
                DeviceUpdated = false;
            }
            await CheckAppState();
            AppsTimer.Enabled = true;
        }

        #endregion

        #region IMMNotificationClient

        /// <summary>
        /// Add, remove and state-change callbacks set both flags.
        /// </summary>
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            DeviceUpdated = true;
            DeviceRemoveOrAdded = true;
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            DeviceUpdated = true;
            DeviceRemoveOrAdded = true;
        }

        public void OnDeviceRemoved(string deviceId)
        {
            DeviceUpdated = true;
            DeviceRemoveOrAdded = true;
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Default-device and property changes only request a device switch, without reporting
            // disable.
            DeviceUpdated = true;
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            DeviceUpdated = true;
        }

        #endregion

    }
}
