using System.Windows.Media;
using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerModelsLib
{
    /// <summary>The preview section: preview on/off, whether the visualizer program has stopped, and the last frame.</summary>
    public class AVPreviewModel : ObservableObjectModel
    {
        /// <summary>How often, in ms, the preview frame is read.</summary>
        public const int PREVIEW_TIMER = 100;

        private bool state;
        private bool previewStopped;
        private ImageSource previewImage;

        public bool State { get => state; set { state = value; OnPropertyChanged(nameof(State)); } }

        public bool PreviewStopped { get => previewStopped; set { previewStopped = value; OnPropertyChanged(nameof(PreviewStopped)); } }

        public ImageSource PreviewImage { get => previewImage; set { previewImage = value; OnPropertyChanged(nameof(PreviewImage)); } }
    }
}
