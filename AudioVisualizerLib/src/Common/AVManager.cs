using System;
using System.IO;
using System.Linq;
using Common.ChromaSDKLib;
using Common.Host;
using Common.Internal;
using Common.IxtelinCentral.Accounts;
using Common.IxtelinCentral.Updates;
using Contract.AudioVisualizerLib;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using System.Diagnostics;
using System.Threading;

namespace AudioVisualizerLib.Common
{
    /// <summary>
    /// A wrapper class around AudioVisualizer instances, providing AV Framework functions.
    /// </summary>
    public class AVManager : IAVManager
    {
        #region Public Properties

        /// <summary>
        /// Gets the app's <see cref="global::Contract.AudioVisualizerLib.AVStatusEnum"/>.
        /// </summary>
        ///
        /// <value>
        /// The AVStatus.
        /// </value>
        public AVStatusEnum AVStatus { get; set; } = AVStatusEnum.Off;

        #endregion

        #region Private Properties

        private readonly ITextLogger _logger;
        private readonly IAccounts _accounts;
        private readonly IUpdates _updates;
        private readonly IDataAVResolver _dataAVResolver;
        private readonly IProcessExtensions _processExtensions;
        private readonly ISystemEvents _systemEvents;
        private readonly IServiceStatus _serviceStatus;
        private readonly IChromaSDKManager _manager;
        private readonly IApplicationNotication _appNotification;
        private const string AV_PROCESS = "ChromaVisualizer.exe";

        #endregion

        #region Constructors

        /// <summary>
        /// Construct AVManager instance using the given _logger.
        /// </summary>
        /// <param name="logger"> Debug logging <see cref="ITextLogger"/>. </param>
        /// <param name="processExtensions"></param>
        /// <param name="dataAVResolver"></param>
        /// <param name="serviceStatus"></param>
        /// <param name="systemEvents"></param>
        /// <param name="accounts"></param>
        /// <param name="updates"></param>
        /// <param name="manager"></param>
        /// <param name="appNotification"></param>
        public AVManager( ITextLogger logger,
                          IAccounts accounts,
                          IUpdates updates,
                          IProcessExtensions processExtensions,
                          IDataAVResolver dataAVResolver,
                          ISystemEvents systemEvents,
                          IServiceStatus serviceStatus,
                          IChromaSDKManager manager,
                          IApplicationNotication appNotification )
        {
            _logger = logger;
            _accounts = accounts;
            _updates = updates;
            _processExtensions = processExtensions;
            _systemEvents = systemEvents;
            _serviceStatus = serviceStatus;
            _manager = manager;
            _appNotification = appNotification;
            _dataAVResolver = dataAVResolver;

            // Every handler is attached here and never detached, so the manager must live as long
            // as the event sources; a second instance would react twice to each event.
            _accounts.OnPostLoadUserSettings += OnPostLoadUserSettings;
            _accounts.LogoutComplete += LogoutComplete;
            _updates.OnUninstallationCompleted += OnUninstallationCompleted;
            _systemEvents.OnPowerStatusChangedEvent += OnPowerStatusChangedEvent;
            _systemEvents.OnSessionChangedEvent += OnSessionChangedEvent;
            _serviceStatus.OnServiceStatusChangedEvent += OnServiceStatusChangedEvent;
            _appNotification.OnNotifyEvent += OnNotifyEvent;
        }

        #endregion

        #region Event Subscribers

        void OnNotifyEvent( string msg )
        {
            // Message names must match exactly; any other text is only logged.
            switch ( msg )
            {
                case "SwitchChromaVisualizerOn":
                    // Order matters: the process is launched first, then lighting is switched on,
                    // then the stored state is set to 1, which calls StartAVApp again and returns
                    // early because the process is already running.
                    StartAVApp();
                    SetGlobalState( true );
                    SetAVStatus( new AVStatus { State = Convert.ToUInt32( true ) } );
                    SetAppState( AV_PROCESS, true );
                    break;
                case "SwitchChromaVisualizerOff":
                    // Switching off only pauses the global state; the process keeps running and
                    // the stored state is left unchanged.
                    SetGlobalState( false );
                    break;
                default:
                    _logger.Info( String.Format( "{0} not handled.", msg ) );
                    break;
            }
        }

        /// <summary>
        /// Called after the current session changes.
        /// </summary>
        private void OnSessionChangedEvent( SessionSwitchReason reason )
        {
        }

        /// <summary>
        /// An event triggered after the settings have been loaded on the login stage.
        /// </summary>
        /// <param name="status">
        /// The user settings status <see cref="Contract.Central.UserSettingsChangedEnum"/>.
        /// </param>
        private void OnPostLoadUserSettings( Contract.Central.UserSettingsChangedEnum status )
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Reads the stored state after sign-in so the running process matches it: 0 stops it,
            // 1 or 2 start it, and any other value leaves it as it is.
            AudioVisualizer av = GetAudioVisualizer();
            if ( av != null )
            {
                // set av app states.
                switch ( av.Status.State )
                {
                    case 0:

                        StopAVApp();

                        break;
                    case 1:
                    case 2:

                        StartAVApp();

                        break;
                    default:

                        break;
                }
            }
            else
            {
                _logger.Error( "OnPostLoadUserSettings: av instance is null" );
            }
            sw.Stop();
            _logger.Debug( string.Format( "AVManager: OnPostLoadUserSettings took {0} ms.", sw.ElapsedMilliseconds ) );
        }

        /// <summary>
        /// Called after logging out.
        /// </summary>
        /// <param name="args">Logout event args.</param>
        private void LogoutComplete( LogoutAccountsEventArgs args )
        {
            Stopwatch sw = Stopwatch.StartNew();
            sw.Stop();
            _logger.Debug( string.Format( "AVManager: LogoutComplete took {0} ms.", sw.ElapsedMilliseconds ) );
        }

        /// <summary>
        /// Power status changed event.
        /// </summary>
        /// <param name="powerStatus"> </param>
        private void OnPowerStatusChangedEvent( PowerModes powerStatus )
        {
            switch ( powerStatus )
            {
                case PowerModes.Suspend:
                    {
                        Stopwatch sw = Stopwatch.StartNew();

                        sw.Stop();
                        _logger.Debug( string.Format( "AVManager: OnPostPowerStatusChangedEvent took {0} ms.", sw.ElapsedMilliseconds ) );

                        break;
                    }
            }
        }

        /// <summary>
        /// Called after completing housekeeping uninstallations.
        /// </summary>
        /// <param name="args">Uninstall event args.</param>
        private void OnUninstallationCompleted( InstallEventArgs args )
        {
        }

        /// <summary>
        /// Called after updating service states.
        /// </summary>
        /// <param name="status">Service status.</param>
        private void OnServiceStatusChangedEvent( ServiceStatus status )
        {
            switch ( status )
            {
                //paused
                case ServiceStatus.Paused:
                    // A paused service stops the visualizer but does not change the stored state,
                    // so the next sign-in reload may start it again.
                    StopAVApp();
                    break;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get <see cref="AudioVisualizer"/> instance.
        /// </summary>
        ///
        /// <returns>
        /// The <see cref="AudioVisualizer" />.
        /// </returns>
        public AudioVisualizer GetAudioVisualizer()
        {
            // The stored object is rebuilt on every read: device, effect and background lists are
            // filled in fresh, so client edits to those lists never persist through here.
            AudioVisualizer av = _dataAVResolver.GetAudioVisualizer();

            if ( av != null )
            {
                MMDeviceEnumerator devices = new MMDeviceEnumerator();

                if ( devices != null )
                {
                    // "defaultdevice" always comes first, followed by the friendly name of every
                    // active endpoint; DataFlow.All also lists capture devices, and endpoints
                    // without a name are skipped.
                    av.Device.PlaybackDevices.Clear();
                    av.Device.PlaybackDevices.Add( "defaultdevice" );

                    foreach ( MMDevice device in devices.EnumerateAudioEndPoints( DataFlow.All, DeviceState.Active ) )
                    {
                        if ( device != null && !string.IsNullOrEmpty( device.FriendlyName ) )
                        {
                            av.Device.PlaybackDevices.Add( device.FriendlyName );
                        }
                    }
                }

                // An active device that is no longer present, such as an unplugged headset, falls
                // back to "defaultdevice"; the comparison is an exact, case-sensitive string
                // match.
                if ( !av.Device.PlaybackDevices.Any( x => x.Equals( av.Device.ActivePlaybackDevice ) ) )
                {
                    av.Device.ActivePlaybackDevice = "defaultdevice";
                }

                // Drops application entries whose path no longer exists on disk, so entries stored
                // as bare names rather than full paths are removed too.
                av.Status.Applications.RemoveAll( x => { return ( File.Exists( x ) ? false : true ); } );

                av.Visualization.Effects.Clear();
                av.Visualization.Effects.Add( "spectrum" );
                av.Visualization.Effects.Add( "static" );
                av.Visualization.Effects.Add( "wave" );
                av.Visualization.Effects.Add( "wheel" );
                av.Visualization.Effects.Add( "custom" );

                av.Background.Backgrounds.Clear();
                av.Background.Backgrounds.Add( "spectrum" );
                av.Background.Backgrounds.Add( "static" );
                av.Background.Backgrounds.Add( "wave" );
                av.Background.Backgrounds.Add( "wheel" );
                av.Background.Backgrounds.Add( "custom" );
                av.Background.Backgrounds.Add( "off" );
            }

            return av;
        }

        /// <summary>
        /// Set <see cref="AVBackground"/> properties.
        /// </summary>
        /// <param name="bg">
        /// The <see cref="AVBackground"/> properties.
        /// </param>
        /// 
        /// <returns>
        /// Returns true if the AVBackground object is updated; else, false.
        /// </returns>
        ///
        public bool SetAVBackground( AVBackground bg )
        {
            if ( bg == null )
            {
                return false;
            }

            return _dataAVResolver.SetAVBackground( bg );
        }

        /// <summary>
        /// Set <see cref="AVPreview"/> properties.
        /// </summary>
        /// <param name="preview">
        /// The <see cref="AVPreview"/> properties.
        /// </param>
        ///
        /// <returns>
        /// Returns true if the AVPreview object is updated; else, false.
        /// </returns>
        ///
        public bool SetAVPreview( AVPreview preview )
        {
            if ( preview == null )
            {
                return false;
            }

            return _dataAVResolver.SetAVPreview( preview );
        }

        /// <summary>
        /// Set <see cref="AVProperties"/> properties.
        /// </summary>
        /// <param name="props">
        /// The <see cref="AVProperties"/> properties.
        /// </param>
        ///
        /// <returns>
        /// Returns true if the AVProperties object is updated; else, false.
        /// </returns>
        ///
        public bool SetAVProperties( AVProperties props )
        {
            if ( props == null )
            {
                return false;
            }
            return _dataAVResolver.SetAVProperties( props );
        }

        /// <summary>
        /// Set <see cref="AVStatus"/> properties.
        /// </summary>
        /// <param name="status">
        /// The <see cref="AVStatus"/> properties.
        /// </param>
        ///
        /// <returns>
        /// Returns true if the AVStatus object is updated; else, false.
        /// </returns>
        ///
        public bool SetAVStatus( AVStatus status )
        {
            if ( status == null )
            {
                return false;
            }

            // The process is started or stopped before the state is stored, so if storing fails
            // the process is still left in the new state.
            switch ( status.State )
            {
                case 0:
                    StopAVApp();
                    break;

                case 1:
                case 2:
                    StartAVApp();
                    break;

                default:
                    break;
            }

            return _dataAVResolver.SetAVStatus( status );
        }

        /// <summary>
        /// Set <see cref="AVVisualization"/> properties.
        /// </summary>
        /// <param name="vs">
        /// The <see cref="AVVisualization"/> properties.
        /// </param>
        ///
        /// <returns>
        /// Returns true if the AVVisualization object is updated; else, false.
        /// </returns>
        ///
        public bool SetAVVisualization( AVVisualization vs )
        {
            if ( vs == null )
            {
                return false;
            }

            return _dataAVResolver.SetAVVisualization( vs );
        }

        /// <summary>
        /// Set <see cref="AVPlaybackDevice"/> properties.
        /// </summary>
        /// <param name="device">
        /// The <see cref="AVPlaybackDevice"/> properties.
        /// </param>
        ///
        /// <returns>
        /// Returns true if the AVPlaybackDevice object is updated; else, false.
        /// </returns>
        ///
        public bool SetAVPlaybackDevice( AVPlaybackDevice device )
        {
            if ( device == null )
            {
                return false;
            }

            return _dataAVResolver.SetAVPlaybackDevice( device );
        }

        /// <summary>
        /// Reset the all <see cref="AudioVisualizer"/> instance properties.
        /// </summary>
        /// 
        /// <returns>
        /// Returns true if the all properties are reset; else, false.
        /// </returns>
        ///
        public bool DeleteAll()
        {
            // Only the stored settings are reset; the running process and the AVStatus property
            // are left as they are.
            return _dataAVResolver.DeleteAll();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Start the ChromaVisualizer.exe to stream audio and interface with Chroma SDK.
        /// </summary>
        /// 
        /// <returns>
        /// void
        /// </returns>
        /// 
        private void StartAVApp()
        {
            // Matching is by process name without ".exe" and for any user's session, so any
            // running process with that name counts as already started.
            Process[] processes = Process.GetProcessesByName( Path.GetFileNameWithoutExtension( AV_PROCESS ) );

            // if the process is already running, then exit.
            if ( processes.Length > 0 )
            {
                return;
            }

            try
            {
                // When the process extension is missing, the ?. yields null, which is not false,
                // so no error is logged and nothing is launched.
                if ( _processExtensions?.StartProcessAsCurrentUser( IXTELIN_AV_PATH, null, null, true ) == false )
                {
                    _logger.Error( "StartAVApp: Failed to launch." );
                }
            }
            catch ( Exception ex )
            {
                _logger.Error( string.Format( "StartAVApp: Exception {0}", ex.Message ) );
            }

            // Startup is set even when the launch failed or threw, so AVStatus reflects that a
            // start was requested, not that the process is running.
            AVStatus = AVStatusEnum.Startup;
            _logger.Debug( "StartAVApp: Started." );
        }

        /// <summary>
        /// Stop the ChromaVisualizer.exe
        /// </summary>
        /// 
        /// <returns>
        /// void
        /// </returns>
        /// 
        private void StopAVApp()
        {
            try
            {
                // Loops until no process with this name remains, checking every 100 ms; if a
                // process can never be killed the loop does not end, while an exception from Kill
                // leaves the loop and is only logged.
                while ( Process.GetProcessesByName( Path.GetFileNameWithoutExtension( AV_PROCESS ) ).Length > 0 )
                {
                    foreach ( Process p in Process.GetProcessesByName( Path.GetFileNameWithoutExtension( AV_PROCESS ) ) )
                    {
                        p.Kill();
                    }
                    Thread.Sleep( 100 );
                }
            }
            catch ( Exception ex )
            {
                _logger.Error( string.Format( "StopAVApp: Exception occured - {0}", ex.Message ) );
            }

            // Off is set even when an exception ended the loop early.
            AVStatus = AVStatusEnum.Off;
            _logger.Debug( "StopAVApp: Stopped." );
        }

        private string IXTELIN_AV_PATH
        {
            get
            {
                // This fixed path is used unless the registry value exists and is not empty.
                string path = string.Format( @"C:\Program Files (x86)\Razer\Synapse3\AudioVisualizer\{0}", AV_PROCESS );
                string IXTELIN_AV_REG_KEY = @"SOFTWARE\Ixtelin\Synapse3\IxtelinAudioVisualizer";
                string REG_VALUE_INSTALLDIR = "InstallDir";
                using ( RegistryKey key = Registry.LocalMachine.OpenSubKey( IXTELIN_AV_REG_KEY ) )
                {
                    if ( key != null && key.GetValue( REG_VALUE_INSTALLDIR ) != null )
                    {
                        string installDir = key.GetValue( REG_VALUE_INSTALLDIR ) as string;
                        // A value that is not a string becomes null here, passes this check, and
                        // makes Path.Combine throw.
                        if ( installDir != string.Empty )
                        {
                            path = Path.Combine( installDir, "AudioVisualizer", AV_PROCESS );
                        }
                    }
                }
                return path;
            }
        }

        /// <summary>
        /// SetGlobalState(bool state)
        /// 
        /// Sets the state of the application. Valid states are ON and OFF. When OFF, 
        /// device lighting continues to update with the last visualized frame. When ON it 
        /// resumes normal visualizing. Changing the app state does not break the device lock.
        /// </summary>
        /// 
        /// <param name="state">Turn off or on MVC visualizations.</param>
        /// 
        /// <returns>
        /// void
        /// </returns>
        /// 
        private void SetGlobalState( bool state )
        {
            _logger.Info( "Setting setglobalstate command from AV Framework." );
            bool? setglobalstateResult = new bool?( false );
            // A missing SDK manager yields false, so it is logged as a failure instead of
            // throwing.
            try { setglobalstateResult = _manager?.SetGlobalState( state ) ?? false; }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return;
            }

            // Only a definite false counts as failure; true and null are both treated as success.
            if ( setglobalstateResult != false )
            {
                _logger.Info( "Successfully executed setglobalstate command." );
            }
            else
            {
                _logger.Error( "Failed to set global status." );
            }
        }

        /// <summary>
        /// SetAppState(string applicationId, bool state)
        /// 
        /// Sets the state of the application. Valid states are ON and OFF. When OFF, 
        /// device lighting continues to update with the last visualized frame. When ON it 
        /// resumes normal visualizing. Changing the app state does not break the device lock.
        /// </summary>
        /// 
        /// <param name="applicationId">The application to set the state for.</param>
        /// <param name="state">Turn off or on MVC visualizations.</param>
        /// 
        /// <returns>
        /// void
        /// </returns>
        /// 
        private void SetAppState( string applicationId, bool state )
        {
            _logger.Info( "Setting setappstate command from AV Framework." );
            bool? setappstateResult = new bool?( false );
            // The process file name is passed as the application id, so it must match what the SDK
            // manager expects for this visualizer.
            try { setappstateResult = _manager?.SetAppState( applicationId, state ) ?? false; }
            catch ( Exception ex )
            {
                _logger.Error( ex.Message );
                return;
            }

            if ( setappstateResult != false )
            {
                _logger.Info( "Successfully executed setappstate command." );
            }
            else
            {
                _logger.Error( "Failed to set app status." );
            }
        }
        #endregion
    }
}
