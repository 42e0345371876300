using System.Collections.ObjectModel;
using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerModelsLib
{
    /// <summary>The status section: State 0 off, 1 on, 2 on while a followed application runs; the followed applications.</summary>
    public class AVStatusModel : ObservableObjectModel
    {
        private uint state;
        private ObservableCollection<string> apps = new ObservableCollection<string>();

        public uint State { get => state; set { state = value; OnPropertyChanged(nameof(State)); } }

        public ObservableCollection<string> Apps { get => apps; set { apps = value; OnPropertyChanged(nameof(Apps)); } }
    }
}
