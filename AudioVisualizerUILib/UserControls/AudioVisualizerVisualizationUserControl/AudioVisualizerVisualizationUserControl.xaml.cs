using System;
using System.Windows.Controls;
using System.Windows.Media;
using AudioVisualizerViewModelsLib;
using Contract.Common;
using Razer.Synapse3.Common;

namespace AudioVisualizerVisualizationUserControlLib
{
    /// <summary>
    /// The visualization section. A choice is sent once the binding has written it to the model (SourceUpdated), so values
    /// set by a load send nothing; during a slider drag the view model holds the sends back until the drag completes.
    /// A picked colour is set on the model, whose Color change the view model sends.
    /// </summary>
    public partial class AudioVisualizerVisualizationUserControl : UserControl
    {
        public AudioVisualizerVisualizationUserControl()
        {
            InitializeComponent();
            colorSelector.PopulatePreDefinedColors(UtilityFunctions.GetAdvancedPresetColors());
        }

        private AVVisualizationViewModel ViewModel => DataContext as AVVisualizationViewModel;

        private void Changed(object sender, EventArgs e) => ViewModel?.VisualizationChangedCommand.Execute(null);

        private void DragStarted(object sender, EventArgs e) => ViewModel?.DragStartedCommand.Execute(null);

        private void DragCompleted(object sender, EventArgs e) => ViewModel?.DragCompletedCommand.Execute(null);

        private void ColorChanged(object sender, ColorPicker.EventArgs<Color> e)
        {
            if (ViewModel?.AVVisualizationModel != null)
            {
                ViewModel.AVVisualizationModel.Color = new RzColor { Red = e.Value.R, Green = e.Value.G, Blue = e.Value.B };
            }
        }
    }
}
