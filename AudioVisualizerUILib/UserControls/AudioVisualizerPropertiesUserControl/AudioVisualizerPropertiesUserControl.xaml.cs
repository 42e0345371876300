using System;
using System.Windows.Controls;
using AudioVisualizerViewModelsLib;

namespace AudioVisualizerPropertiesUserControlLib
{
    /// <summary>
    /// The properties section: decay and scale sliders. A value is sent once the binding has written it to the model;
    /// during a drag the view model holds the sends back until the drag completes.
    /// </summary>
    public partial class AudioVisualizerPropertiesUserControl : UserControl
    {
        public AudioVisualizerPropertiesUserControl()
        {
            InitializeComponent();
        }

        private AVPropertiesViewModel ViewModel => DataContext as AVPropertiesViewModel;

        private void LevelChanged(object sender, EventArgs e) => ViewModel?.LevelChangedCommand.Execute(null);

        private void DragStarted(object sender, EventArgs e) => ViewModel?.DragStartedCommand.Execute(null);

        private void DragCompleted(object sender, EventArgs e) => ViewModel?.DragCompletedCommand.Execute(null);
    }
}
