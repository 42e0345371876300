/*
 * Loads, holds, saves and deletes the user's audio visualizer settings in server storage under one
 * key, at the location given by the utility's app settings. Loading runs when the accounts service
 * raises its pre-load event, and a failed or throwing read is replaced by defaults that are
 * written back. Each setter copies one section into the in-memory object and then saves the whole
 * object. Only when that save succeeds does the setter raise the settings event with the section
 * name, which the hub manager turns into a broadcast.
 */
using Common.Internal;
using Common.IxtelinCentral.Accounts;
using Common.Storage;
using Contract.AudioVisualizerLib;
using Contract.Central;
using Contract.Common;
using System;
using System.Diagnostics;


namespace AudioVisualizerLib.Storage
{
    public class AudioVisualizerDataResolver : IDataAVResolver
    {
        #region Storage variable names
        /// <summary>
        /// Storage key used for every read, write and delete.
        /// </summary>
        public static readonly string _AUDIOVISUALIZER = "AudioVisualizer";
        #endregion

        #region Private Members

        private readonly ITextLogger _logger;
        private readonly Utility _util;
        private readonly IServerWriter _server;
        private readonly IAccounts _accounts;
        /// <summary>
        /// Null until a load produces an object, and every setter returns false while it is null.
        /// </summary>
        private AudioVisualizer _audioVisualizer;

        #endregion

        #region Constructors

        public AudioVisualizerDataResolver(ITextLogger logger, Utility util, IServerWriter server, IAccounts account)
        {
            _logger = logger;
            _util = util;
            _server = server;
            _accounts = account;
            // Settings are loaded only when the accounts service raises this event; until then
            // GetAudioVisualizer returns null and the setters return false.
            _accounts.OnPreLoadUserSettings += OnPreLoadUserSettings;
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Raises "All" even when loading stopped early for an empty location; listeners then read
        /// the previous object, or null on the first load.
        /// </summary>
        private void OnPreLoadUserSettings(UserSettingsChangedEnum status)
        {
            // The load and the synchronous "All" notification are timed together, so the logged
            // duration includes the listeners' broadcast.
            Stopwatch sw = Stopwatch.StartNew();
            LoadAudioVisualizer();
            OnAVSettingsUpdatedEvent?.Invoke("All");
            sw.Stop();
            _logger.Debug(string.Format("AudioVisualizerDataResolver: OnPreLoadUserSettings took {0} ms.", sw.ElapsedMilliseconds));
        }
        #endregion

        #region Methods

        private void LoadAudioVisualizer()
        {
            // An empty location returns before _audioVisualizer is touched, which keeps any
            // earlier settings.
            string location = _util.GetAppSettings();
            if (string.IsNullOrEmpty(location))
            {
                return;
            }

            try
            {
                // A fresh object is passed by ref so the read can fill or replace it; on failure
                // GenerateDefault discards it.
                _audioVisualizer = new AudioVisualizer();
                if (_server.Read(location, _AUDIOVISUALIZER, ref _audioVisualizer))
                    _logger.Info("LoadAudioVisualizer: Successfully loaded audio visualizer.");
                else
                {
                    _logger.Error("LoadAudioVisualizer: Failed to load audio visualizer.");
                    GenerateDefault();
                }
            }
            catch (Exception e)
            {
                _logger.Error($"LoadAudioVisualizer: Exception occured during loading of audio visualizer. {e.Message}");
                GenerateDefault();
            }
        }
        /// <summary>
        /// Replaces the settings with a full default set and saves it. If that save fails, the
        /// defaults stay in memory only. No event is raised here because the caller raises "All"
        /// afterwards.
        /// </summary>
        private void GenerateDefault()
        {
            _logger.Info($"GenerateDefault: Generating default values for audio visualizer");
            _audioVisualizer = new AudioVisualizer();

            // Set Status Values
            _audioVisualizer.Status.State   = 0;
            _audioVisualizer.Status.Applications.Clear();
            
            // Set Device Values
            _audioVisualizer.Device.ActivePlaybackDevice = "defaultdevice";
            _audioVisualizer.Device.PlaybackDevices.Clear();
            _audioVisualizer.Device.PlaybackDevices.Add("defaultdevice");
            
            // Set Preview Values
            _audioVisualizer.Preview.State = 0;

            // Set Visualization Values
            _audioVisualizer.Visualization.ActiveEffect = "spectrum";
            // The effect list is fixed: SetAVVisualization rebuilds the same five names, so a
            // stored list is never kept after an update.
            _audioVisualizer.Visualization.Effects.Clear();
            _audioVisualizer.Visualization.Effects.Add("spectrum");
            _audioVisualizer.Visualization.Effects.Add("static");
            _audioVisualizer.Visualization.Effects.Add("wave");
            _audioVisualizer.Visualization.Effects.Add("wheel");
            _audioVisualizer.Visualization.Effects.Add("custom");

            _audioVisualizer.Visualization.Brightness = 100;
            _audioVisualizer.Visualization.ColorStops.Clear();
            // Pure green; the background below gets the same colour but brightness 30 instead of
            // 100.
            _audioVisualizer.Visualization.Color = new RzColor { Red = 0x00, Green = 0xff, Blue = 0x00 };

            // Set Background Values
            _audioVisualizer.Background.ActiveBackground = "off";
            // The same effect names plus "off", which is also the default active background.
            _audioVisualizer.Background.Backgrounds.Clear();
            _audioVisualizer.Background.Backgrounds.Add("spectrum");
            _audioVisualizer.Background.Backgrounds.Add("static");
            _audioVisualizer.Background.Backgrounds.Add("wave");
            _audioVisualizer.Background.Backgrounds.Add("wheel");
            _audioVisualizer.Background.Backgrounds.Add("custom");
            _audioVisualizer.Background.Backgrounds.Add("off");

            _audioVisualizer.Background.Reactive = false;
            _audioVisualizer.Background.Brightness = 30;
            _audioVisualizer.Background.ColorStops.Clear();
            _audioVisualizer.Background.Color = new RzColor { Red = 0x00, Green = 0xff, Blue = 0x00 };

            // Set Properties Values
            _audioVisualizer.Properties.Decay = 5;
            _audioVisualizer.Properties.Scale = 5;

            SaveAudioVisualizer();
        }

        /// <summary>
        /// Writes the whole object, not one section, and reads the location again on each call. It
        /// returns false for an empty location, a failed write or an exception, and it never
        /// throws.
        /// </summary>
        private bool SaveAudioVisualizer()
        {
            bool saved = false;
            try
            {
                string location = _util.GetAppSettings();
                if (string.IsNullOrEmpty(location))
                    return false;

                if (_server.Write(location, _AUDIOVISUALIZER, _audioVisualizer))
                {
                    _logger.Info("SaveAudioVisualizer: Successfully updated AudioVisualizer");
                    saved = true;
                }
                else
                {
                    _logger.Error("SaveAudioVisualizer: Failed to write default audio visualizer to storage.");
                    saved = false;
                }
            }
            catch (Exception e)
            {
                _logger.Error($"SaveAudioVisualizer: Exception occured during writing of default audio visualizer to storage. {e.Message}");
                saved = false;
            }

            return saved;
        }
        #endregion

        #region IDataResolver Interface

        /// <summary>
        /// Raised with a section key ("All", "AVBackground", "AVPreview", "AVProperties",
        /// "AVStatus", "AVVisualization", "AVPlaybackDevice"), which must match the hub manager's
        /// switch cases for a broadcast to happen.
        /// </summary>
        public event OnAVSettingsUpdated OnAVSettingsUpdatedEvent;

        /// <summary>
        /// Returns the live object, not a copy, so callers share the same instance that the setters
        /// update.
        /// </summary>
        public AudioVisualizer GetAudioVisualizer()
        {
            return _audioVisualizer;
        }

        /// <summary>
        /// Incoming Backgrounds are ignored and the fixed six names are rebuilt. ColorStops and
        /// Color are replaced only when non-null, so a null keeps the current value. Changes stay
        /// in memory even when the save fails and false is returned.
        /// </summary>
        public bool SetAVBackground(AVBackground bg)
        {
            if (bg == null || _audioVisualizer == null)
                return false;

            _audioVisualizer.Background.ActiveBackground = bg.ActiveBackground;

            _audioVisualizer.Background.Backgrounds.Clear();
            _audioVisualizer.Background.Backgrounds.Add("spectrum");
            _audioVisualizer.Background.Backgrounds.Add("static");
            _audioVisualizer.Background.Backgrounds.Add("wave");
            _audioVisualizer.Background.Backgrounds.Add("wheel");
            _audioVisualizer.Background.Backgrounds.Add("custom");
            _audioVisualizer.Background.Backgrounds.Add("off");

            _audioVisualizer.Background.Reactive   = bg.Reactive;
            _audioVisualizer.Background.Brightness = bg.Brightness;

            if (bg.ColorStops != null)
            {
                _audioVisualizer.Background.ColorStops.Clear();
                _audioVisualizer.Background.ColorStops.AddRange(bg.ColorStops);
            }

            if (bg.Color != null)
            {
                _audioVisualizer.Background.Color = bg.Color;
            }

            // The event fires only after a successful save, so a failed save is reported only
            // through the false result. For example, a saved background change raises
            // "AVBackground" and clients receive av.Background.
            if (SaveAudioVisualizer())
                OnAVSettingsUpdatedEvent?.Invoke("AVBackground");
            else
                return false;

            return true;
        }

        public bool SetAVPreview(AVPreview preview)
        {
            if (preview == null || _audioVisualizer == null)
                return false;

            _audioVisualizer.Preview.State = preview.State;

            if (SaveAudioVisualizer())
                OnAVSettingsUpdatedEvent?.Invoke("AVPreview");
            else
                return false;

            return true;
        }


        /// <summary>
        /// Example: props with Decay 3 and Scale 7 overwrite both values, and a successful save
        /// raises "AVProperties", so the hub manager sends av.Properties to all clients.
        /// </summary>
        public bool SetAVProperties(AVProperties props)
        {
            if (props == null || _audioVisualizer == null)
                return false;

            _audioVisualizer.Properties.Decay = props.Decay;
            _audioVisualizer.Properties.Scale = props.Scale;

            if (SaveAudioVisualizer())
                OnAVSettingsUpdatedEvent?.Invoke("AVProperties");
            else
                return false;

            return true;
        }

        public bool SetAVStatus(AVStatus status)
        {
            if (status == null || _audioVisualizer == null)
                return false;

            _audioVisualizer.Status.State = status.State;
            
            // Unlike the colour stops in the other setters, Applications is cleared first, so a
            // null list in the input leaves it empty rather than unchanged.
            _audioVisualizer.Status.Applications.Clear();
            if (status.Applications != null)
                _audioVisualizer.Status.Applications.AddRange(status.Applications);

            if (SaveAudioVisualizer())
                OnAVSettingsUpdatedEvent?.Invoke("AVStatus");
            else
                return false;

            return true;
        }

        public bool SetAVVisualization(AVVisualization vs)
        {
            if (vs == null || _audioVisualizer == null)
                return false;

            // The effect list is rebuilt to the fixed five names regardless of vs.Effects;
            // ColorStops and Color follow the same keep-on-null rule as the background.
            _audioVisualizer.Visualization.ActiveEffect = vs.ActiveEffect;
            _audioVisualizer.Visualization.Effects.Clear();
            _audioVisualizer.Visualization.Effects.Add("spectrum");
            _audioVisualizer.Visualization.Effects.Add("static");
            _audioVisualizer.Visualization.Effects.Add("wave");
            _audioVisualizer.Visualization.Effects.Add("wheel");
            _audioVisualizer.Visualization.Effects.Add("custom");
            
            _audioVisualizer.Visualization.Brightness = vs.Brightness;
            

            if (vs.ColorStops != null)
            {
                _audioVisualizer.Visualization.ColorStops.Clear();
                _audioVisualizer.Visualization.ColorStops.AddRange(vs.ColorStops);
            }

            if (vs.Color != null)
            {
                _audioVisualizer.Visualization.Color = vs.Color;
            }

            if (SaveAudioVisualizer())
                OnAVSettingsUpdatedEvent?.Invoke("AVVisualization");
            else
                return false;

            return true;
        }

        public bool SetAVPlaybackDevice(AVPlaybackDevice device)
        {
            if (device == null || _audioVisualizer == null)
                return false;

            _audioVisualizer.Device.ActivePlaybackDevice = device.ActivePlaybackDevice;

            // The device list is reset to just "defaultdevice", whatever device the input names as
            // active.
            _audioVisualizer.Device.PlaybackDevices.Clear();
            _audioVisualizer.Device.PlaybackDevices.Add("defaultdevice");

            if (SaveAudioVisualizer())
                OnAVSettingsUpdatedEvent?.Invoke("AVPlaybackDevice");
            else
                return false;

            return true;
        }

        /// <summary>
        /// Deletes only the stored copy: the in-memory object is kept, GetAudioVisualizer still
        /// returns it, and no settings event is raised. Returns false for an empty location, a
        /// refused delete or an exception.
        /// </summary>
        public bool DeleteAll()
        {
            var result = false;

            try
            {
                string location = _util.GetAppSettings();
                if (string.IsNullOrEmpty(location))
                    return false;

                if (_server.Delete(location, _AUDIOVISUALIZER))
                {
                    _logger.Info("DeleteAll: Successfully deleted AudioVisualizer");
                    result = true;
                }
            }
            catch (Exception e)
            {
                _logger.Error($"DeleteAll: Exception occured {e.Message}");
                return false; 
            }

            return result;
        }
        #endregion
    }
}
