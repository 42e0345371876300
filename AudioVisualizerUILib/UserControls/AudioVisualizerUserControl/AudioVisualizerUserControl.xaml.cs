using System;
using System.Windows.Controls;
using AudioVisualizerViewModelsLib;

namespace AudioVisualizerUserControlLib
{
    /// <summary>
    /// The status section: state, followed applications and playback device. A choice runs the view model's command
    /// once the binding has written it to the model (SourceUpdated), so values set by a load send nothing.
    /// </summary>
    public partial class AudioVisualizerUserControl : UserControl
    {
        public AudioVisualizerUserControl()
        {
            InitializeComponent();
        }

        private AVViewModel ViewModel => DataContext as AVViewModel;

        private void StateChanged(object sender, EventArgs e) => ViewModel?.StateChangedCommand.Execute(null);

        private void PlaybackDeviceChanged(object sender, EventArgs e) => ViewModel?.PlaybackDeviceChangedCommand.Execute(null);
    }
}
