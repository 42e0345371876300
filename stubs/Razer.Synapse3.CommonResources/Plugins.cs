// Stand-in for the plug-in and tab-menu types of the host desktop program's framework, which is outside this
// project: the plug-in base that the host loads, its model, the host's main tab menu and the tab item style.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Razer.Synapse3.Model;
using Razer.Synapse3.ViewModelCommon;

namespace Razer.Synapse3.Configurator.Plugins
{
    public abstract class PluginBase
    {
        public PluginModel GetSetPluginModel { get; set; }

        public abstract UserControl GetUiContent();

        public virtual void OnPluginStart()
        {
        }

        public virtual void OnPluginStop()
        {
        }
    }
}

namespace Razer.Synapse3.Model
{
    public class PluginModel
    {
        public string PluginCode { get; set; }
    }
}

namespace Razer.Synapse3.ViewModel
{
    public class TabMenuVM : ObservableObjectModel
    {
        private PluginModel curentPlugin;

        public ObservableCollection<PluginModel> GetAllPlugins { get; } = new ObservableCollection<PluginModel>();

        public PluginModel CurentPlugin
        {
            get => curentPlugin;
            set
            {
                curentPlugin = value;
                OnPropertyChanged(nameof(CurentPlugin));
            }
        }
    }
}

namespace Razer.Synapse3.DynamicTabMenuControl
{
    public class TabMenu : UserControl
    {
    }
}

namespace Razer.Synapse3.CommonResources.Common
{
    public class RzTabItem : TabItem
    {
    }
}
