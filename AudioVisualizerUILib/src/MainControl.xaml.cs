/*
 * Hosts the audio visualizer view model in a tabbed WPF control and ties it to the host's
 * navigation history. On Loaded it builds a client, a hub, a Chroma SDK client and a view model,
 * or re-initializes the kept view model; on Unloaded it tears them down, unless the high-contrast
 * flag is set. Each real tab change records a history entry using the current IsBackForward value
 * and then resets that value to -1. A language-change handler, attached while loaded, rewrites the
 * product name shown in the main window.
 */
using AudioVisualizerCommonLib;
using AudioVisualizerViewModelsLib;
using Razer.Synapse3.CommonResources.Common;
using Razer.Synapse3.Configurator.Plugins;
using Razer.Synapse3.Common;
using Razer.Synapse3.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Contract.Common;

namespace AudioVisualizerUILib
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : UserControl, Razer.Synapse3.Common.CommonNavigationalPropertiesInterface
    {
        /// <summary>
        /// Passed to TraceAndUpdateUserNavigationHistory with every tab change, then put back to -1
        /// both after that call and in InitializeAndLoad.
        /// </summary>
        private int isBackForward;
        private UserNavigationHistory objUserNavigationHistory;
        private bool isLoading = false;

        /// <summary>
        /// Null before the first Loaded and after a full unload; AudioVisualizer_Loaded uses that
        /// to choose between building a new view model and calling Initialize on this one.
        /// </summary>
        private AudioVisualizerViewModel objAudioVisualizerVM;
        AudioVisualizerClient _audioVisualizerClient = null;
        AudioVisualizerHub _audioVisualizerHub = null;
        ChromaSDKClient _chromaSDKClient = null;

        public Razer.Synapse3.Model.PluginModel PluginModelObject { get; set; }

        /// <summary>
        /// Loaded and Unloaded can fire many times over the control's life, so all setup and
        /// teardown of connections lives in those handlers rather than here.
        /// </summary>
        public MainControl()
        {
            InitializeComponent();
            
            this.Loaded += AudioVisualizer_Loaded;
            this.Unloaded += AudioVisualizer_Unloaded;
            InitializeAndLoad();
        }

        public void InitializePlugin()
        {
            InitializeAndLoad();
        }

        private void InitializeAndLoad()
        {
            this.IsBackForward = -1;
            // Keeps the instance from GetInstance so UpdatePluginHistory can clear its
            // IsHistoryUpdate flag before each trace.
            this.objUserNavigationHistory = UserNavigationHistory.GetInstance();
        }

        #region Properties
        public int IsBackForward
        {
            get
            {
                return this.isBackForward;
            }
            set
            {
                isBackForward = value;
            }
        }

        /// <summary>
        /// Write-only; RzAudioVisualizer does not use it, but the unload handler sets -1 to clear
        /// the selection, which TbPluginSubMenuSelectionChanged ignores.
        /// </summary>
        public int SelectedTab
        {
            set
            {
                TbPluginSubMenu.SelectedIndex = value;
            }
        }

        public bool IsMouseDown { get; set; }

        public bool IsMouseUp { get; set; }

        public bool IsFirstRun { get; set; }

        public string SelectedGrid
        {
            set
            {
            }
        }
        #endregion

        #region Eventys
        private void TbPluginSubMenuSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // isLoading guards against re-entry while the history is being updated, and index -1
            // is skipped because the unload handler clears the selection that way.
            // Selection changes of the sections' lists bubble up to here too: they are not tab changes.
            if (sender is TabControl && e.OriginalSource == sender && (sender as TabControl).SelectedIndex != -1 && !isLoading)
            {
                isLoading = true;
                UpdatePluginHistory();
                String tabName = ((TabItem)TbPluginSubMenu.SelectedItem).Name;
                isLoading = false;
            }
        }

        private void UpdatePluginHistory()
        {
            try
            {
                // If the selected item is not a TabItem, currentTab is null and reading Header
                // throws, which ends in the catch below and is only logged.
                TabItem currentTab = TbPluginSubMenu.SelectedItem as TabItem;
                UserNavigationModel objPluginNavigationModel = new UserNavigationModel()
                {
                    MenuItem = UtilityFunctions.pluginListDictionary.Where(p =>
                       (p.Value == (int)Razer.Synapse3.Common.Constants.ModuleCode.AUDIO_VISUALIZER)).Select(p => p.Key).FirstOrDefault(),
                    SubMenuItem = currentTab.Header.ToString(),
                    SubMenuItemIndex = TbPluginSubMenu.SelectedIndex,
                    IsCurrent = true,
                    DeviceName = Razer.Synapse3.Common.Constants.RAZER_AUDIOVISUALIZER_MODULE
                };
                this.objUserNavigationHistory.IsHistoryUpdate = false;
                UtilityFunctions.TraceAndUpdateUserNavigationHistory(objPluginNavigationModel, this.IsBackForward);
                // Back to -1 so later tab changes pass -1 unless IsBackForward is set again first.
                IsBackForward = -1;
            }
            catch (Exception ex)
            {
                RzLogger.WriteLogs("Device Name: " + (Razer.Synapse3.Common.ApplicationSetting.GetApplicationSettingInstance().CurrentDevice as Device).Name +
                    System.Environment.NewLine + "Stack Trace: " + System.Environment.NewLine + ex.StackTrace.ToString());
            }
        }

        private void AudioVisualizer_Unloaded(object sender, RoutedEventArgs e)
        {
            // With the flag set, this unload only clears the flag and keeps the view model,
            // connections and language handler; the next Loaded then calls Initialize on the kept
            // view model instead of building new objects.
            if (Razer.Synapse3.Common.ApplicationSetting.GetApplicationSettingInstance().WindowsHighContrastTheme)
            {
                Razer.Synapse3.Common.ApplicationSetting.GetApplicationSettingInstance().WindowsHighContrastTheme = false;
                return;
            }

            UtilityFunctions.LanguageChange -= UtilityFunctions_LanguageChange;
            this.SelectedTab = -1;
            // Dropping the view model makes the next Loaded build new client, hub and SDK
            // connections rather than reusing stopped ones.
            // Its sections let go of their events and stop the preview timer first.
            this.objAudioVisualizerVM?.UnLoadedCommand.Execute(null);
            this.objAudioVisualizerVM = null;
            _audioVisualizerClient = null;
            if (_audioVisualizerHub != null)
            {
                _audioVisualizerHub.Stop();
                _audioVisualizerHub = null;
            }
            // Disposed but not nulled; the next Loaded replaces it because the view model is null
            // by then.
            _chromaSDKClient?.Dispose();
        }

        private void AudioVisualizer_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.objAudioVisualizerVM == null)
            {
                _audioVisualizerClient = new AudioVisualizerClient();
                _audioVisualizerHub = new AudioVisualizerHub();
                _chromaSDKClient = new ChromaSDKClient();
                this.objAudioVisualizerVM = new AudioVisualizerViewModel(_audioVisualizerClient, _audioVisualizerHub, _chromaSDKClient);
            }
            else
            {
                this.objAudioVisualizerVM.Initialize();
            }
            // Set on every load, so bindings follow whichever view model instance is current.
            this.DataContext = this.objAudioVisualizerVM;
            // Removed first, since a high-contrast unload keeps it, and removed on full unload, so
            // the handler is attached at most once.
            UtilityFunctions.LanguageChange -= UtilityFunctions_LanguageChange;
            UtilityFunctions.LanguageChange += UtilityFunctions_LanguageChange;
        }

        void UtilityFunctions_LanguageChange()
        {
            // Missing elements are skipped silently; if the resource is missing, the text becomes
            // null.
            Grid bottomProductCover = UtilityFunctions.FindElementByName<Grid>(Application.Current.MainWindow, "bottomProductCover");
            if (bottomProductCover != null)
            {
                TextBlock txtProductName = bottomProductCover.FindName("txtProductName") as TextBlock;
                if (txtProductName != null)
                    txtProductName.Text = Application.Current.TryFindResource(Constants.RAZER_AUDIOVISUALIZER_MODULE)?.ToString();
            }
        }
        #endregion
    }
}
