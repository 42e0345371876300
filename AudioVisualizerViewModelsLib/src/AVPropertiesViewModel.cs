/*
 * Sends the visualizer's Decay and Scale values to the client as an AVProperties message.
 * LevelChangedCommand sends on each change unless a slider drag is in progress;
 * DragCompletedCommand clears the drag flag and sends once. Sends run on thread-pool tasks and are
 * skipped while the public IsLoading flag, which starts true, is set or the client is null.
 */
using System.Windows.Input;

using Ixtelin.Synapse3.Common;
using AudioVisualizerModelsLib;
using AudioVisualizerCommonLib;
using Ixtelin.Synapse3.ViewModelCommon;

namespace AudioVisualizerViewModelsLib
{
    public class AVPropertiesViewModel : ObservableObjectModel
    {
        private AVPropertiesModel avPropertiesModel;
        public AVPropertiesModel AVPropertiesModel
        {
            get { return avPropertiesModel; }
            set
            {
                avPropertiesModel = value;
                OnPropertyChanged("AVPropertiesModel");
            }
        }

        private bool isDragStarted = false;
        public ICommand DragStartedCommand { get; set; }
        public ICommand DragCompletedCommand { get; set; }
        public ICommand LevelChangedCommand { get; set; }
        public IAudioVisualizerClient _audioVisualizerClient;
        public volatile bool IsLoading = true;

        public AVPropertiesViewModel(IAudioVisualizerClient audioVisualizerClient)
        {
            _audioVisualizerClient = audioVisualizerClient;
            
            Initialize();
        }

        internal void Initialize()
        {
            InitializeCommands();
        }

        private void InitializeCommands()
        {
            DragStartedCommand = new RelayCommand(DragStarted);
            DragCompletedCommand = new RelayCommand(DragCompleted);
            LevelChangedCommand = new RelayCommand(LevelChanged);
        }

        private void DragStarted(object obj)
        {
            isDragStarted = true;
        }

        /// <summary>
        /// Sends without checking IsLoading here; SetAvProperties performs that check itself on the
        /// task thread.
        /// </summary>
        private void DragCompleted(object obj)
        {
            isDragStarted = false;
            System.Threading.Tasks.Task.Run(() =>
            {
                SetAvProperties();
            });
        }

        /// <summary>
        /// Changes during a drag are dropped, because DragCompleted sends the final values once the
        /// drag ends.
        /// </summary>
        private void LevelChanged(object obj)
        {
            if (IsLoading || isDragStarted || _audioVisualizerClient == null)
            {
                return;
            }
            System.Threading.Tasks.Task.Run(() =>
            {
                SetAvProperties();
            });
        }

        /// <summary>
        /// Reads Decay and Scale from the model when the task runs, so several quick changes may
        /// all send the latest values.
        /// </summary>
        private void SetAvProperties()
        {
            if (IsLoading || _audioVisualizerClient == null)
            {
                return;
            }

            Contract.AudioVisualizerLib.AVProperties avProperty = new Contract.AudioVisualizerLib.AVProperties()
            {
                Decay = avPropertiesModel.Decay,
                Scale = avPropertiesModel.Scale
            };
            _audioVisualizerClient?.Set(avProperty);
        }        

        /// <summary>
        /// This class attaches no event handlers, so there is nothing to release.
        /// </summary>
        public void Unload()
        {
        }
    }
}
