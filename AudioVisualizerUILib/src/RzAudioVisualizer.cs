/*
 * Plugin entry point that owns the single MainControl created in its constructor. GetUiContent
 * hands the panel the plugin model and returns it, OnPluginStart resets the panel's navigation
 * state, OnPluginStop releases the panel, and GetDispatcher exposes the panel's UI-thread
 * dispatcher.
 */
using AudioVisualizerCommonLib;
using AudioVisualizerUserControlLib;
using AudioVisualizerViewModelsLib;
using Razer.Synapse3.Common;
using System.Windows.Controls;

namespace AudioVisualizerUILib
{
    public class RzAudioVisualizer : Razer.Synapse3.Configurator.Plugins.PluginBase
    {
        MainControl _Panel = null;

        public RzAudioVisualizer()
        {
            _Panel = new MainControl();
        }

        public override UserControl GetUiContent()
        {
            _Panel.PluginModelObject = this.GetSetPluginModel;
            return _Panel;
        }
        public override void OnPluginStart()
        {
            base.OnPluginStart();
            _Panel.InitializePlugin();
        }

        public override void OnPluginStop()
        {
            // Released before the base stop runs; GetUiContent and GetDispatcher both read this
            // field.
            _Panel = null;
            base.OnPluginStop();
        }

        public System.Windows.Threading.Dispatcher GetDispatcher()
        {
            return _Panel.Dispatcher;
        }
    }
}
