/*
 * Sends the audio visualizer's visualization settings from a bound model to the client. A change
 * of the model's Color or the VisualizationChangedCommand queues a send on a thread-pool task,
 * unless IsLoading is set or a slider drag is in progress. The end of a drag queues exactly one
 * send. SetAvVisualization turns SelectedGradient into color stops on the UI dispatcher, then
 * copies the effect, brightness and color values into an AVVisualization for the client's Set.
 * While a language change re-assigns Effects and ActiveEffect, IsLoading is held true. Unload
 * detaches both the static language handler and the model handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AudioVisualizerCommonLib;
using AudioVisualizerModelsLib;
using Contract.AudioVisualizerLib;
using Razer.Synapse3.Common;
using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerViewModelsLib
{
    public class AVVisualizationViewModel : ObservableObjectModel
    {
        /// <summary>
        /// Model being edited; the worker thread in SetAvVisualization reads its effect, brightness
        /// and color values directly.
        /// </summary>
        private AVVisualizationModel avVisualizationModel;
        /// <summary>
        /// True between DragStarted and DragCompleted; LevelChanged ignores changes during that
        /// time, so a drag leads to a single send when it completes.
        /// </summary>
        private bool isDragStarted;

        private IAudioVisualizerClient audioVisualizerClient;

        public AVVisualizationModel AVVisualizationModel
        {
            get => avVisualizationModel;
            set
            {
                if (avVisualizationModel != null)
                    avVisualizationModel.PropertyChanged -= AvVisualizationModel_PropertyChanged;
                avVisualizationModel = value;
                OnPropertyChanged(nameof(AVVisualizationModel));
                // The handler is attached to each new model; it is detached from the previous
                // model above and from the last one in Unload.
                if (value != null)
                {
                    avVisualizationModel.PropertyChanged += AvVisualizationModel_PropertyChanged;
                }
            }
        }

        public ICommand DragStartedCommand { get; set; }
        public ICommand DragCompletedCommand { get; set; }
        public ICommand VisualizationChangedCommand { get; set; }
        /// <summary>
        /// Volatile because the UI thread writes it while Task.Run threads read it; it starts true,
        /// so nothing is sent until the parent's OnLoad clears it after assigning the model.
        /// </summary>
        public volatile bool IsLoading = true;

        public AVVisualizationViewModel(
            IAudioVisualizerClient audioVisualizerClient)
        {
            this.audioVisualizerClient = audioVisualizerClient;
            Initialize();
        }

        internal void Initialize()
        {
            InitializeCommands();
        }

        private void AvVisualizationModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Color changes are forwarded, and they pass through LevelChanged's guards like a
            // command call.
            if (e.PropertyName == nameof(AVVisualizationModel.Color))
            {
                LevelChanged(null);
            }
        }

        private void InitializeCommands()
        {
            DragStartedCommand = new RelayCommand(DragStarted);
            DragCompletedCommand = new RelayCommand(DragCompleted);
            VisualizationChangedCommand = new RelayCommand(LevelChanged);
            // The event is static, so Unload must remove this handler; otherwise the event keeps
            // this instance reachable.
            UtilityFunctions.LanguageChange += UtilityFunctions_LanguageChange;
        }

        private void UtilityFunctions_LanguageChange()
        {
            // The previous value is saved and restored rather than cleared, so a language change
            // during a load leaves IsLoading true.
            bool wasLoading = IsLoading;
            IsLoading = true;
            var tmpEffects = AVVisualizationModel.Effects;
            var tmpActiveEffect = AVVisualizationModel.ActiveEffect;
            // Each property is set to null and then back to its saved value, so the final
            // assignment is a change from null rather than the same value again.
            AVVisualizationModel.Effects = null;
            AVVisualizationModel.Effects = tmpEffects;
            AVVisualizationModel.ActiveEffect = null;
            AVVisualizationModel.ActiveEffect = tmpActiveEffect;
            IsLoading = wasLoading;
        }

        private void DragStarted(object obj)
        {
            isDragStarted = true;
        }

        private void DragCompleted(object obj)
        {
            isDragStarted = false;
            // A drag end sends without checking isDragStarted, which was just cleared, but
            // SetAvVisualization still checks IsLoading and the client.
            Task.Run(() =>
            {
                SetAvVisualization();
            });
        }

        private void LevelChanged(object obj)
        {
            // Sends are skipped during a load, while a drag is in progress, and when there is no
            // client.
            if (IsLoading || isDragStarted || audioVisualizerClient == null)
            {
                return;
            }
            
            // Runs on the thread pool so the client call does not block the UI thread.
            Task.Run(() =>
            {
                SetAvVisualization();
            });
        }

        private void SetAvVisualization()
        {
            // Checked again because IsLoading may have become true between queueing the task and
            // running it.
            if (IsLoading || audioVisualizerClient == null)
            {
                return;
            }
            var colorsWithStops = new List<ColorStop>();
            // Invoke runs synchronously on the UI thread, so colorsWithStops is already filled
            // when the AVVisualization is built below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                AVUtilityHelper.GetColorStopsFromGradient(ref colorsWithStops, avVisualizationModel.SelectedGradient);
            });

            var visualization = new AVVisualization
            {
                ActiveEffect = avVisualizationModel.ActiveEffect,
                Effects = avVisualizationModel.Effects,
                Brightness = avVisualizationModel.Brightness,
                ColorStops = colorsWithStops,
                Color = avVisualizationModel.Color
            };
            audioVisualizerClient?.Set(visualization);
        }

        public void Unload()
        {
            // Detaching is needed here because the static LanguageChange event would otherwise
            // keep calling this instance.
            UtilityFunctions.LanguageChange -= UtilityFunctions_LanguageChange;
            if (avVisualizationModel != null)
            {
                avVisualizationModel.PropertyChanged -= AvVisualizationModel_PropertyChanged;
            }
        }
    }
}
