using System;
using System.Windows.Controls;
using System.Windows.Media;
using AudioVisualizerViewModelsLib;
using Contract.Common;
using Razer.Synapse3.Common;

namespace AudioVisualizerBackgroundUserControlLib
{
    /// <summary>
    /// The background section. A choice is sent once the binding has written it to the model (SourceUpdated), so values
    /// set by a load send nothing; during a slider drag the view model holds the sends back until the drag completes.
    /// A picked colour is set on the model, whose Color change the view model sends.
    /// </summary>
    public partial class AudioVisualizerBackgroundUserControl : UserControl
    {
        public AudioVisualizerBackgroundUserControl()
        {
            InitializeComponent();
            colorSelector.PopulatePreDefinedColors(UtilityFunctions.GetAdvancedPresetColors());
        }

        private AVBackgroundViewModel ViewModel => DataContext as AVBackgroundViewModel;

        private void Changed(object sender, EventArgs e) => ViewModel?.BackgroundChangedCommand.Execute(null);

        private void DragStarted(object sender, EventArgs e) => ViewModel?.DragStartedCommand.Execute(null);

        private void DragCompleted(object sender, EventArgs e) => ViewModel?.DragCompletedCommand.Execute(null);

        private void ColorChanged(object sender, ColorPicker.EventArgs<Color> e)
        {
            if (ViewModel?.AVBackgroundModel != null)
            {
                ViewModel.AVBackgroundModel.Color = new RzColor { Red = e.Value.R, Green = e.Value.G, Blue = e.Value.B };
            }
        }
    }
}
