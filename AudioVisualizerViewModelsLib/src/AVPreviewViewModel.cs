/*
 * Drives the live preview of the visualizer. StateChangedCommand sends the on/off state to the
 * client, and SetState then starts or stops a System.Timers.Timer. While the timer runs, each tick
 * reads a PreviewImage from the AudioVisualizerMapper, decodes its bytes into a frozen BitmapImage
 * on the UI dispatcher and stores it in the model's PreviewImage. Hub status events set
 * PreviewStopped. The isUnloaded flag, set by AppClosing or Unload, stops ticks from doing work
 * and stops StartPreview from starting the timer. AVPreviewModel must be assigned before the timer
 * can tick or StartPreview is called.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Windows.Media.Imaging;

using Ixtelin.Synapse3.Common;
using AudioVisualizerViewModelsLib;
using AudioVisualizerModelsLib;
using AudioVisualizerCommonLib;
using Ixtelin.Synapse3.ViewModelCommon;
using AudioVisualizerMapperLib;
using Contract.AudioVisualizerLib;
using System.Timers;

namespace AudioVisualizerViewModelsLib
{
    public class AVPreviewViewModel : ObservableObjectModel
    {
        private AVPreviewModel avPreviewModel;
        public AVPreviewModel AVPreviewModel
        {
            get { return avPreviewModel; }
            set
            {
                avPreviewModel = value;
                OnPropertyChanged("AVPreviewModel");
            }
        }
        public ICommand StateChangedCommand { get; set; }
        public volatile bool IsLoading = true;
        private IAudioVisualizerClient audioVisualizerClient;
        private AudioVisualizerMapper audioVisualizerMapper;
        private IAudioVisualizerHub audioVisualizerHub;
        /// <summary>
        /// Shared between the UI thread, timer threads and tasks. It is reset only by Initialize.
        /// </summary>
        bool isUnloaded = false;

        public AVPreviewViewModel(IAudioVisualizerClient audioVisualizerClient, IAudioVisualizerHub audioVisualizerHub)
        {
            this.audioVisualizerClient = audioVisualizerClient;
            this.audioVisualizerHub = audioVisualizerHub;            
            Initialize();
        }

        internal void Initialize()
        {
            // Initialize is internal and can run again after Unload, so it clears the flag that
            // Unload sets.
            isUnloaded = false;
            InitializeCommands();
            
            // Removing the handler before adding it keeps AppClosing at one subscription when
            // Initialize is called more than once.
            UtilityFunctions.AppClosing -= UtilityFunctions_AppClosing;
            UtilityFunctions.AppClosing += UtilityFunctions_AppClosing;
            // If anything here throws, the error is logged and construction continues. The timer
            // may then be missing, and StartPreview would later log its own error.
            try
            {
                audioVisualizerHub.OnAVChanged += AudioVisualizerHub_OnAVChanged;
                audioVisualizerHub.Start();

                if (audioVisualizerMapper == null)
                {
                    audioVisualizerMapper = new AudioVisualizerMapper();
                }

                // The timer is created stopped; only StartPreview starts it.
                _imgAvTimer = new System.Timers.Timer();
                _imgAvTimer.Interval = AVPreviewModel.PREVIEW_TIMER;
                _imgAvTimer.Elapsed -= PreviewTimer_Tick;
                _imgAvTimer.Elapsed += PreviewTimer_Tick;
            }
            catch (Exception e)
            {
                Ixtelin.Synapse3.Logging.RzLogger.WriteLine("Error: audioVisualizerHub cannot be initialized" + e.ToString());
            }

        }

        private System.Timers.Timer _imgAvTimer;

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so the cheap checks run here and the image work
        /// is queued to the UI thread.
        /// </summary>
        private void PreviewTimer_Tick(object sender, EventArgs e)
        {
            if (avPreviewModel.State == false || isUnloaded == true || Application.Current == null)
            {
                return;
            }
                        
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Unload may have cleared the timer between the tick and this queued callback
                // running.
                if (_imgAvTimer == null)
                {
                    return;
                }
                // Disabling the timer while reading and decoding keeps ticks from piling up behind
                // a slow frame. It is re-enabled at the end.
                _imgAvTimer.Enabled = false;
                
                PreviewImage image = null;
                // When Read returns false there is no new frame, and the previous preview image
                // stays.
                if (audioVisualizerMapper.Read(out image))
                {
                    byte[] imageBytes = image.ByteArrayImage;
                    BitmapImage bitmap = new BitmapImage();
                    using (MemoryStream stream = new MemoryStream(imageBytes, 0, imageBytes.Length))
                    {
                        bitmap.BeginInit();
                        bitmap.StreamSource = stream;
                        // OnLoad makes EndInit read the whole stream, so the bitmap stays valid
                        // after the using block disposes the stream. Freeze makes the bitmap
                        // immutable so that it can be shared across threads.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;                        
                        bitmap.EndInit();
                        bitmap.Freeze();
                        stream.Flush();
                    }

                    if (bitmap != null)
                    {
                        avPreviewModel.PreviewImage = bitmap;
                    }                
                }
                _imgAvTimer.Enabled = true;
            }), null);
        }

        /// <summary>
        /// Only AVIdle (the program stopped visualizing) marks the preview as stopped; every other status clears PreviewStopped.
        /// </summary>
        private void AudioVisualizerHub_OnAVChanged(AVStatusEnum status)
        {
            if (AVPreviewModel != null)
            {
                AVPreviewModel.PreviewStopped = (status == AVStatusEnum.AVIdle);
            }
        }

        /// <summary>
        /// Once the app is closing, ticks return early, and a later StartPreview stops the timer
        /// instead of starting it.
        /// </summary>
        private void UtilityFunctions_AppClosing()
        {
            Ixtelin.Synapse3.Logging.RzLogger.WriteLine("App is closing in Audio Visualizer");
            isUnloaded = true;
        }

        private void InitializeCommands()
        {
            StateChangedCommand = new RelayCommand(StateChanged);
        }

        /// <summary>
        /// Runs SetState off the UI thread. The IsLoading check stops sends while the view is being
        /// populated.
        /// </summary>
        private void StateChanged(object obj)
        {
            if (IsLoading || audioVisualizerClient == null)
            {
                return;
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                SetState();
            });
        }

        private void SetState()
        {
            if (IsLoading || audioVisualizerClient == null)
            {
                return;
            }

            // The boolean state travels as a number: true becomes 1 and false becomes 0.
            Contract.AudioVisualizerLib.AVPreview data = new Contract.AudioVisualizerLib.AVPreview()
            {
                State = (uint)(avPreviewModel.State ? 1 : 0)
            };

            audioVisualizerClient?.Set(data);

            // Runs after the send, so the local timer follows the state that was just sent.
            StartPreview();
        }

        /// <summary>
        /// Starts the timer only when the preview is on and the instance is not unloaded; otherwise
        /// it stops the timer. Exceptions, such as a missing timer, are logged instead of thrown.
        /// </summary>
        public void StartPreview()
        {
            try
            {
                if (avPreviewModel.State == true && isUnloaded == false)
                {
                    _imgAvTimer.Start();
                }
                else
                {
                    _imgAvTimer.Stop();
                }
            }
            catch (Exception e)
            {
                Ixtelin.Synapse3.Logging.RzLogger.WriteLine("Error while getting preview:" + e);
            }
        }

        /// <summary>
        /// Sets isUnloaded and clears the timer so that ticks already queued return early. It also
        /// detaches every handler this class attached.
        /// </summary>
        public void Unload()
        {
            if (audioVisualizerHub != null)
            {
                audioVisualizerHub.OnAVChanged -= AudioVisualizerHub_OnAVChanged;
            }
            isUnloaded = true;            
            UtilityFunctions.AppClosing -= UtilityFunctions_AppClosing;

            if (_imgAvTimer != null)
            {
                _imgAvTimer.Elapsed -= PreviewTimer_Tick;
            }
            _imgAvTimer?.Stop();
            _imgAvTimer = null;
        }
    }
}
