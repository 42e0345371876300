/*
 * Builds the audio visualizer page from five section view models that share one client. OnLoad
 * fetches the visualizer model, fills in default color stops where the client returns none, and
 * assigns a new model to each section while every section's IsLoading is true. It then clears the
 * flags and starts the preview. Hub AVEnable notifications fetch the model again but replace only
 * the status and playback-device models. IsChromaSDKEnabled is derived from the visualizer state
 * and the Chroma SDK application list, and EnableChromaApp turns on both the global state and this
 * app's state. The Unload command detaches every handler this class and its sections registered.
 */
using System.Linq;
using System.Threading.Tasks;
using AudioVisualizerCommonLib;
using AudioVisualizerModelsLib;
using Contract.AudioVisualizerLib;
using Contract.ChromaSDKLib;
using Razer.Synapse3.Common;
using Razer.Synapse3.Common.Interfaces;
using Razer.Synapse3.DynamicTabMenuControl;
using Razer.Synapse3.Logging;
using Razer.Synapse3.ViewModel;
using Razer.Synapse3.ViewModelCommon;
using System;
using System.Windows;
using System.Windows.Input;

namespace AudioVisualizerViewModelsLib
{
    public class AudioVisualizerViewModel : ObservableObjectModel
    {
        private AVBackgroundViewModel avBackgroundViewModel;
        private AVPropertiesViewModel avPropertiesViewModel;
        private AVPreviewViewModel avPreviewViewModel;
        private AVVisualizationViewModel avVisualizationViewModel;
        private AVViewModel avViewModel;
        private IAudioVisualizerClient audioVisualizerClient;
        private IChromaSDKClient chromaSDKClient;
        private IAudioVisualizerHub audioVisualizerHub;
        private bool isChromaSDKEnabled;
        /// <summary>
        /// Matched against ChromaApplications ids in CheckIfChromaVisualizerIsON and passed to
        /// SetAppState in EnableChromaApp.
        /// </summary>
        public const string AVId = "ChromaVisualizer.exe";

        public AVBackgroundViewModel AVBackgroundViewModel
        {
            get => avBackgroundViewModel;
            set
            {
                avBackgroundViewModel = value;
                OnPropertyChanged(nameof(AVBackgroundViewModel));
            }
        }

        public AVPropertiesViewModel AVPropertiesViewModel
        {
            get => avPropertiesViewModel;
            set
            {
                avPropertiesViewModel = value;
                OnPropertyChanged(nameof(AVPropertiesViewModel));
            }
        }

        public AVPreviewViewModel AVPreviewViewModel
        {
            get => avPreviewViewModel;
            set
            {
                avPreviewViewModel = value;
                OnPropertyChanged(nameof(AVPreviewViewModel));
            }
        }

        public AVVisualizationViewModel AVVisualizationViewModel
        {
            get => avVisualizationViewModel;
            set
            {
                avVisualizationViewModel = value;
                OnPropertyChanged(nameof(AVVisualizationViewModel));
            }
        }

        public AVViewModel AVViewModel
        {
            get => avViewModel;
            set
            {
                avViewModel = value;
                OnPropertyChanged(nameof(AVViewModel));
            }
        }

        public bool IsChromaSDKEnabled
        {
            get => isChromaSDKEnabled;
            set
            {
                isChromaSDKEnabled = value;
                OnPropertyChanged(nameof(IsChromaSDKEnabled));
            }
        }

        public AudioVisualizerViewModel(
            IAudioVisualizerClient audioVisualizerClient,
            IAudioVisualizerHub audioVisualizerHub,
            IChromaSDKClient chromaSDKClient)
        {
            this.audioVisualizerClient = audioVisualizerClient;
            this.chromaSDKClient = chromaSDKClient;
            this.audioVisualizerHub = audioVisualizerHub;
            avBackgroundViewModel = new AVBackgroundViewModel(audioVisualizerClient);
            avPreviewViewModel = new AVPreviewViewModel(
                audioVisualizerClient,
                audioVisualizerHub);
            avPropertiesViewModel = new AVPropertiesViewModel(audioVisualizerClient);
            avVisualizationViewModel = new AVVisualizationViewModel(audioVisualizerClient);
            // Unlike the other sections, AVViewModel is assigned through its property, so a change
            // notification is raised before its handler is attached below.
            AVViewModel = new AVViewModel(audioVisualizerClient);
            AVViewModel.OnStateChangedEvent += AVViewModel_OnStateChangedEvent;
            // AccountsClient.Instance() returns a shared object whose event would keep this
            // instance reachable; Unload removes the handler.
            AccountsClient.Instance().OnPostFirstSyncComplete += AudioVisualizerViewModel_OnPostFirstSyncComplete;
            Initialize();
        }

        /// <summary>
        /// Each state reported by AVViewModel recomputes IsChromaSDKEnabled.
        /// </summary>
        private async void AVViewModel_OnStateChangedEvent(uint state)
        {
            await CheckIfChromaVisualizerIsON(state);
        }

        private void AudioVisualizerViewModel_OnPostFirstSyncComplete()
        {
            // Re-reads the preview status after the first account sync; Off means the preview is
            // stopped.
            avPreviewViewModel.AVPreviewModel.PreviewStopped = 
                audioVisualizerClient.GetAudioVisualizerPreviewStatus() == AVStatusEnum.Off;
        }

        public void Initialize()
        {
            // Starts true and keeps that value until OnLoad's check, or a state change, replaces
            // it.
            IsChromaSDKEnabled = true;
            avBackgroundViewModel.Initialize();
            avPreviewViewModel.Initialize();
            avPropertiesViewModel.Initialize();
            avVisualizationViewModel.Initialize();
            AVViewModel.Initialize();
            UnLoadedCommand = new RelayCommand(Unload);
            EnableChromaAppCommand = new RelayCommand(EnableChromaApp);
            OpenChromaAppCommand = new RelayCommand(OpenChromaApp);
                
            // OnLoad is async void, so Initialize continues to the hub setup once OnLoad reaches
            // its first pending await, before the models are assigned.
            OnLoad();
            try
            {
                // The handler is attached before Start, so notifications raised after the hub
                // starts reach it.
                audioVisualizerHub.OnAVChanged += AudioVisualizerHub_OnAVChanged;
                audioVisualizerHub.Start();
            }
            catch (Exception ex)
            {
                // A hub failure is only logged; the page still loads without live AVEnable
                // updates.
                RzLogger.WriteLine("Error: audioVisualizerHub cannot be initialized" + ex);
            }
        }

        /// <summary>
        /// Only an AVEnable notification triggers a reload; any other status is ignored.
        /// </summary>
        private async void AudioVisualizerHub_OnAVChanged(AVStatusEnum status)
        {
            if (status != AVStatusEnum.AVEnable)
            {
                return;
            }
            // The whole model is fetched again, but only Status and Device are used.
            var model = await audioVisualizerClient.GetAudioVisualizer();
            if (model != null)
            {
                AVViewModel.IsLoading = true;
                // Invoke blocks until both models are assigned on the UI thread, so IsLoading is
                // cleared only after they are in place.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    AVViewModel.AVStatusModel = new AVStatusModel
                    {
                        State = model.Status.State,
                        Apps = new System.Collections.ObjectModel.ObservableCollection<string>(model.Status.Applications.OrderBy(x => x))
                    };
                    AVViewModel.AVPlaybackDeviceModel = new AVPlaybackDeviceModel
                    {
                        ActivePlaybackDevice = model.Device.ActivePlaybackDevice,
                        PlaybackDevices = model.Device.PlaybackDevices
                    };
                });
                AVViewModel.IsLoading = false;
            }
        }

        public ICommand UnLoadedCommand { get; set; }

        public ICommand EnableChromaAppCommand { get; set; }
        public ICommand OpenChromaAppCommand { get; set; }

        public async void OnLoad()
        {
            var model = await audioVisualizerClient.GetAudioVisualizer();
            // When the model is null, no section model is assigned and IsChromaSDKEnabled keeps
            // its initial true.
            if (model != null) await CheckIfChromaVisualizerIsON(model.Status.State);
            if (model != null)
            {
                // A chained assignment sets all five flags; for AVVisualizationViewModel this
                // makes LevelChanged and SetAvVisualization return early while the models are
                // swapped.
                AVBackgroundViewModel.IsLoading =
                    AVPropertiesViewModel.IsLoading =
                        AVVisualizationViewModel.IsLoading =
                            AVViewModel.IsLoading =
                                AVPreviewViewModel.IsLoading = true;
                // An empty stop list is replaced by the defaults, so GetGradientColor always gets
                // stops to build SelectedGradient from.
                if (!model.Background.ColorStops.Any())
                {
                    RzLogger.WriteLine("fill default color stops");
                    var colorsWithStops = new System.Collections.Generic.List<ColorStop>();
                    AVUtilityHelper.GetDefaultColorStops(ref colorsWithStops);
                    model.Background.ColorStops = colorsWithStops != null ? colorsWithStops.ToList() : null;
                }
                AVBackgroundViewModel.AVBackgroundModel = new AVBackgroundModel
                {
                    ActiveBackground = model.Background.ActiveBackground,
                    Brightness = model.Background.Brightness,
                    Reactive = model.Background.Reactive,
                    Backgrounds = model.Background.Backgrounds,
                    SelectedGradient = AVUtilityHelper.GetGradientColor(model.Background.ColorStops),
                    Color = model.Background.Color
                };
                AVPropertiesViewModel.AVPropertiesModel = new AVPropertiesModel
                {
                    Decay = model.Properties.Decay,
                    Scale = model.Properties.Scale
                };
                AVPreviewViewModel.AVPreviewModel = new AVPreviewModel
                {
                    State = model.Preview.State == 1,
                    PreviewStopped =  audioVisualizerClient.GetAudioVisualizerPreviewStatus() == AVStatusEnum.Off
                };
                // Same default-stop fill as for the background, applied to the visualization
                // stops.
                if (!model.Visualization.ColorStops.Any())
                {
                    RzLogger.WriteLine("fill default color stops");
                    var colorsWithStops = new System.Collections.Generic.List<ColorStop>();
                    AVUtilityHelper.GetDefaultColorStops(ref colorsWithStops);
                    model.Visualization.ColorStops = colorsWithStops != null ? colorsWithStops.ToList() : null;
                }
                AVVisualizationViewModel.AVVisualizationModel = new AVVisualizationModel
                {
                    ActiveEffect = model.Visualization.ActiveEffect,
                    Effects = model.Visualization.Effects,
                    Brightness = model.Visualization.Brightness,
                    SelectedGradient = AVUtilityHelper.GetGradientColor(model.Visualization.ColorStops),
                    Color = model.Visualization.Color
                };
                AVViewModel.AVStatusModel = new AVStatusModel
                {
                    State = model.Status.State,
                    Apps = new System.Collections.ObjectModel.ObservableCollection<string>(model.Status.Applications.OrderBy(x => x))
                };
                AVViewModel.AVPlaybackDeviceModel = new AVPlaybackDeviceModel
                {
                    ActivePlaybackDevice = model.Device.ActivePlaybackDevice,
                    PlaybackDevices = model.Device.PlaybackDevices
                };
                // Flags are cleared only after every section model is assigned, so later user
                // edits are sent to the client.
                AVBackgroundViewModel.IsLoading =
                    AVPropertiesViewModel.IsLoading =
                        AVVisualizationViewModel.IsLoading =
                            AVViewModel.IsLoading =
                                AVPreviewViewModel.IsLoading = false;
                // The preview starts last, after the models and flags are in their final state.
                AVPreviewViewModel.StartPreview();
            }
        }

        private async Task CheckIfChromaVisualizerIsON(uint state)
        {
            var chromaSDKList = await chromaSDKClient.GetList();
            // State 0 always yields true, although the list is still fetched. Otherwise SDK
            // integration must be enabled globally and the entry whose Id is AVId must be enabled.
            // For example, with state 1, GlobalEnabled true and no such entry, ?.Enabled is null,
            // which is not true, so the result is false.
            IsChromaSDKEnabled = state == 0 ||
                                 (chromaSDKList.GlobalEnabled &&
                                  chromaSDKList.ChromaApplications
                                      .FirstOrDefault(x => x.Id.Equals(AVId))?.Enabled == true);
        }

        /// <summary>
        /// Detaches the section handlers, the hub handler and the sync handler so this instance
        /// stops getting events after the view unloads.
        /// </summary>
        private void Unload(object obj)
        {
            // Each section detaches its own handlers first; then the hub and account handlers
            // attached in the constructor and Initialize are removed.
            AVBackgroundViewModel.Unload();
            AVPropertiesViewModel.Unload();
            AVVisualizationViewModel.Unload();
            AVViewModel.Unload();
            AVPreviewViewModel.Unload();
            audioVisualizerHub.OnAVChanged -= AudioVisualizerHub_OnAVChanged;
            AccountsClient.Instance().OnPostFirstSyncComplete -= AudioVisualizerViewModel_OnPostFirstSyncComplete;
        }

        private void OpenChromaApp(object obj)
        {
            // Looks up the control named "MainTabMenu" in the main window and uses its DataContext
            // as the tab menu view model.
            var tabMenuVM = (TabMenuVM)((TabMenu)Window.GetWindow(Application.Current.MainWindow)
                .FindName("MainTabMenu")).DataContext;
            // Switches to the first plugin whose code matches the broadcaster module; if none
            // matches, the current tab is left unchanged.
            foreach (var plugin in tabMenuVM.GetAllPlugins?.ToList())
            {
                if (plugin.PluginCode == Constants.RAZER_CHROMABROADCASTER_MODULE)
                {
                    tabMenuVM.CurentPlugin = plugin;
                    break;
                }
            }
        }

        /// <summary>
        /// Global state is awaited before the per-app state, which is awaited too; a failure of
        /// either is logged and IsChromaSDKEnabled keeps its old value.
        /// </summary>
        private async void EnableChromaApp(object obj)
        {
            try
            {
                await chromaSDKClient.SetGlobalState(true);
                await chromaSDKClient.SetAppState(AVId, true);
                IsChromaSDKEnabled = true;                       
            }
            catch (Exception e)
            {
                RzLogger.WriteLine(e?.ToString());
            }
        }
    }
}
