using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerModelsLib
{
    /// <summary>The properties section: how fast the bars fall (decay) and how many bands are averaged (scale).</summary>
    public class AVPropertiesModel : ObservableObjectModel
    {
        private uint decay;
        private uint scale;

        public uint Decay { get => decay; set { decay = value; OnPropertyChanged(nameof(Decay)); } }

        public uint Scale { get => scale; set { scale = value; OnPropertyChanged(nameof(Scale)); } }
    }
}
