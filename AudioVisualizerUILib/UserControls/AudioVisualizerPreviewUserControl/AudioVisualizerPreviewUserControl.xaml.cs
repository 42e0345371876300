using System.Windows.Controls;

namespace AudioVisualizerPreviewUserControlLib
{
    /// <summary>The preview section: preview on/off and the last frame of the visualizer program.</summary>
    public partial class AudioVisualizerPreviewUserControl : UserControl
    {
        public AudioVisualizerPreviewUserControl()
        {
            InitializeComponent();
        }
    }
}
