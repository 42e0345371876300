/*
 * Keeps an AVBackgroundModel in step with the UI and sends its current settings to the audio
 * visualizer client as one AVBackground message. Three commands (drag started, drag completed,
 * background changed) and the model's own Color change all lead to SetAvBackground, which runs on
 * a thread-pool task. The isDragStarted flag holds back sends while a slider is dragged, and drag
 * completion sends once. IsLoading is a public flag that starts true, so nothing is sent until the
 * owner clears it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.ComponentModel;

using Ixtelin.Synapse3.Common;
using AudioVisualizerCommonLib;
using AudioVisualizerModelsLib;
using Ixtelin.Synapse3.ViewModelCommon;
using Contract.AudioVisualizerLib;

namespace AudioVisualizerViewModelsLib
{
    public class AVBackgroundViewModel : ObservableObjectModel
    {
        private AVBackgroundModel avBackgroundModel;
        public AVBackgroundModel AVBackgroundModel
        {
            get { return avBackgroundModel; }
            set
            {
                // The replaced model no longer sends.
                if (avBackgroundModel != null)
                    avBackgroundModel.PropertyChanged -= AvBackgroundModel_PropertyChanged;
                avBackgroundModel = value;
                OnPropertyChanged("AVBackgroundModel");

                if(value != null)
                {
                    avBackgroundModel.PropertyChanged += AvBackgroundModel_PropertyChanged;
                }
            }
        }        
        private bool isDragStarted = false;
        public ICommand DragStartedCommand { get; set; }
        public ICommand DragCompletedCommand { get; set; }
        public ICommand BackgroundChangedCommand { get; set; }
        public volatile bool IsLoading = true;
        private IAudioVisualizerClient audioVisualizerClient;

        public AVBackgroundViewModel(IAudioVisualizerClient audioVisualizerClient)
        {
            this.audioVisualizerClient = audioVisualizerClient;

            Initialize();
        }

        /// <summary>
        /// Only a Color change triggers a send here. It passes through LevelChanged, so the
        /// loading, drag and null-client checks still apply.
        /// </summary>
        private void AvBackgroundModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Color")
            {
                LevelChanged(null);
            }            
        }

        internal void Initialize()
        {
            InitializeCommands();
            // LanguageChange is a static event, so it holds this instance until Unload removes the
            // handler.
            UtilityFunctions.LanguageChange += UtilityFunctions_LanguageChange;
        }

        /// <summary>
        /// Rebinds the model's lists so that views re-read them after a language switch. It expects
        /// AVBackgroundModel to be set already. IsLoading is forced true during the rebind so that
        /// commands fired by the list and selection changes return without sending, and the earlier
        /// value is restored afterwards.
        /// </summary>
        private void UtilityFunctions_LanguageChange()
        {
            bool wasLoading = IsLoading;
            IsLoading = true;

            List<string> backgrounds = AVBackgroundModel.Backgrounds;
            string activeBg = AVBackgroundModel.ActiveBackground;

            // Setting null and then the saved value makes each assignment a real change, even
            // though the final list and selection are the same objects as before.
            AVBackgroundModel.Backgrounds = null;
            AVBackgroundModel.Backgrounds = backgrounds;

            AVBackgroundModel.ActiveBackground = null;
            AVBackgroundModel.ActiveBackground = activeBg;            

            IsLoading = wasLoading;
        }

        private void InitializeCommands()
        {
            DragStartedCommand = new RelayCommand(DragStarted);
            DragCompletedCommand = new RelayCommand(DragCompleted);
            BackgroundChangedCommand = new RelayCommand(LevelChanged);
        }

        private void DragStarted(object obj)
        {
            isDragStarted = true;
        }

        private void DragCompleted(object obj)
        {
            isDragStarted = false;
            System.Threading.Tasks.Task.Run(() =>
            {
                SetAvBackground();
            });
        }

        /// <summary>
        /// A command parameter is ignored. During a drag every change is skipped, and DragCompleted
        /// sends the final value once.
        /// </summary>
        private void LevelChanged(object obj)
        {
            if (IsLoading || isDragStarted || audioVisualizerClient == null)
            {
                return;
            }

            System.Threading.Tasks.Task.Run(() =>
            {
                SetAvBackground();
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread and checks IsLoading again, because DragCompleted queues
        /// this call without checking it.
        /// </summary>
        private void SetAvBackground()
        {
            if (IsLoading || audioVisualizerClient == null)
            {
                return;
            }

            List<ColorStop> colorsWithStops = new List<ColorStop>();
            // Dispatcher.Invoke runs the conversion on the application's UI thread and waits for
            // it, so colorsWithStops is filled before the message below is built.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                AudioVisualizerCommonLib.AVUtilityHelper.GetColorStopsFromGradient(ref colorsWithStops,
                                                                                    avBackgroundModel.SelectedGradient);
            }));

            Contract.AudioVisualizerLib.AVBackground item = new Contract.AudioVisualizerLib.AVBackground()
            {
                ActiveBackground = avBackgroundModel.ActiveBackground,
                Backgrounds = avBackgroundModel.Backgrounds,
                Reactive = avBackgroundModel.Reactive,
                Brightness = avBackgroundModel.Brightness,
                ColorStops = colorsWithStops,
                Color = avBackgroundModel.Color
            };

            audioVisualizerClient?.Set(item);
        }

        /// <summary>
        /// Removes both subscriptions so that neither the static event nor the model calls back
        /// into this instance.
        /// </summary>
        public void Unload()
        {
            UtilityFunctions.LanguageChange -= UtilityFunctions_LanguageChange;

            if(avBackgroundModel != null)
            {
                avBackgroundModel.PropertyChanged -= AvBackgroundModel_PropertyChanged;
            }
        }
    }
}
