/*
 * Backs the main visualizer settings: the on/off state, the list of application paths kept in
 * AVStatusModel.Apps, and the playback-device selection in AVPlaybackDeviceModel. Commands edit
 * the models and queue SetState or SetPlaybackDevice on thread-pool tasks. These send AVStatus or
 * AVPlaybackDevice messages to the client and do nothing while IsLoading, which starts true, is
 * set or the client is null. After each status send, OnStateChangedEvent reports the state to
 * listeners. A static language-change subscription refreshes the device list and must be removed
 * with Unload.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Linq;


using Ixtelin.Synapse3.Common;
using Ixtelin.Synapse3.ViewModelCommon;
using AudioVisualizerModelsLib;
using AudioVisualizerCommonLib;

namespace AudioVisualizerViewModelsLib
{
    public class AVViewModel : ObservableObjectModel
    {
        private AVStatusModel avStatusModel;
        public AVStatusModel AVStatusModel
        {
            get { return avStatusModel; }
            set
            {   
                avStatusModel = value;
                OnPropertyChanged("AVStatusModel");
            }
        }

        private AVPlaybackDeviceModel avPlaybackDeviceModel;
        public AVPlaybackDeviceModel AVPlaybackDeviceModel
        {
            get { return avPlaybackDeviceModel; }
            set
            {
                avPlaybackDeviceModel = value;
                OnPropertyChanged("AVPlaybackDeviceModel");
            }
        }
        

        public ICommand StateChangedCommand { get; set; }
        public ICommand PlaybackDeviceChangedCommand { get; set; }
        public ICommand AddPlaybackDeviceCommand { get; set; }
        public ICommand DeletePlaybackDeviceCommand { get; set; }
        private IAudioVisualizerClient audioVisualizerClient;
        public volatile bool IsLoading = true;

        public AVViewModel(IAudioVisualizerClient audioVisualizerClient)
        {
            this.audioVisualizerClient = audioVisualizerClient;
            Initialize();
        }

        internal void Initialize()
        {
            InitializeCommands();
            UtilityFunctions.LanguageChange += UtilityFunctions_LanguageChange;
        }

        /// <summary>
        /// Expects AVPlaybackDeviceModel to be set. IsLoading is held true so that
        /// PlaybackDeviceChanged, if the rebind fires it, returns without sending, and the earlier
        /// value is restored afterwards.
        /// </summary>
        private void UtilityFunctions_LanguageChange()
        {
            bool wasLoading = IsLoading;
            IsLoading = true;
            
            List<string> devices = AVPlaybackDeviceModel.PlaybackDevices;
            string activePlaybackDevice = AVPlaybackDeviceModel.ActivePlaybackDevice;

            // Assigning null and then the saved value makes each assignment a real change, so
            // bindings re-read the list and selection for the new language.
            AVPlaybackDeviceModel.PlaybackDevices = null;
            AVPlaybackDeviceModel.PlaybackDevices = devices;

            AVPlaybackDeviceModel.ActivePlaybackDevice = null;
            AVPlaybackDeviceModel.ActivePlaybackDevice = activePlaybackDevice;
            
            IsLoading = wasLoading;
        }

        private void InitializeCommands()
        {
            StateChangedCommand = new RelayCommand(StateChanged);
            PlaybackDeviceChangedCommand = new RelayCommand(PlaybackDeviceChanged);
            AddPlaybackDeviceCommand = new RelayCommand(AddPlaybackDevice);
            DeletePlaybackDeviceCommand = new RelayCommand(DeletePlaybackApp);
        }


        /// <summary>
        /// The command parameter is the application path to remove. A null or empty parameter does
        /// nothing. The status is re-sent after the removal.
        /// </summary>
        private void DeletePlaybackApp(object obj)
        {
            string application = obj != null ? obj.ToString() : null;
            if (string.IsNullOrEmpty(application))
            {
                return;
            }

            avStatusModel.Apps.Remove(application);

            System.Threading.Tasks.Task.Run(() =>
            {
                SetState();
            });
        }

        /// <summary>
        /// Lets the user pick a single existing executable, starting in the Program Files folder.
        /// The path is added to Apps and the status is re-sent.
        /// </summary>
        private void AddPlaybackDevice(object obj)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog()
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Filter = "exe | *.exe;"
            };

            // ShowDialog returns a nullable bool, so a cancelled or closed dialog leaves the list
            // unchanged.
            if (openFileDlg.ShowDialog() == true)
            {
                string application = openFileDlg.FileName;

                // An exact path that is already listed is logged and rejected, so no duplicates
                // are added.
                if (avStatusModel.Apps.Contains(application))
                {
                    Ixtelin.Synapse3.Logging.RzLogger.Error("App is already in the list");
                    return;
                }

                avStatusModel.Apps.Add(application);

                System.Threading.Tasks.Task.Run(() =>
                {
                    SetState();
                });
            }
        }

        /// <summary>
        /// Raised from the task thread after each status send, with the state value that was just
        /// sent.
        /// </summary>
        public event Action<uint> OnStateChangedEvent;

        /// <summary>
        /// Checks only IsLoading; SetState checks for a null client before sending.
        /// </summary>
        private void StateChanged(object obj)
        {
            if (IsLoading)
            {
                return;
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                SetState();
            });
        }

        private void PlaybackDeviceChanged(object obj)
        {
            if (IsLoading)
            {
                return;
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                SetPlaybackDevice();
            });
        }

        private void SetState()
        {
            if (IsLoading || audioVisualizerClient == null)
            {
                return;
            }

            // ToList copies Apps into a new list, so the message carries a copy of the current
            // entries rather than the model's own collection.
            Contract.AudioVisualizerLib.AVStatus data = new Contract.AudioVisualizerLib.AVStatus()
            {
                State = avStatusModel.State,
                Applications = avStatusModel.Apps.ToList()
            };

            audioVisualizerClient?.Set(data);
            // Not raised when SetState returns early, for example while loading or with no client.
            OnStateChangedEvent?.Invoke(avStatusModel.State);
        }

        private void SetPlaybackDevice()
        {
            if (IsLoading || audioVisualizerClient == null)
            {
                return;
            }

            Contract.AudioVisualizerLib.AVPlaybackDevice item = new Contract.AudioVisualizerLib.AVPlaybackDevice()
            {
                ActivePlaybackDevice = avPlaybackDeviceModel.ActivePlaybackDevice,
                PlaybackDevices = avPlaybackDeviceModel.PlaybackDevices
            };

            audioVisualizerClient?.Set(item);
        }

        /// <summary>
        /// Only the language-change subscription is removed; no other handlers are attached by this
        /// class.
        /// </summary>
        public void Unload()
        {
            UtilityFunctions.LanguageChange -= UtilityFunctions_LanguageChange;            
        }
    }
}
