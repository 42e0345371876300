/*
 * Holds the visualization section's state for binding. Each setter stores the value and then calls
 * OnPropertyChanged with the property's name, even when the value is unchanged.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Contract.Common;
using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerModelsLib
{
    /// <summary>The visualization section: the effect and its choices, brightness, gradient and single colour.</summary>
    public class AVVisualizationModel : ObservableObjectModel
    {
        private string activeEffect;
        /// <summary>
        /// Only assigning a new list notifies listeners, since List&lt;T&gt; raises no change
        /// events of its own.
        /// </summary>
        private List<string> effects;
        private uint brightness;
        private LinearGradientBrush selectedGradient;
        private RzColor color;

        public string ActiveEffect { get => activeEffect; set { activeEffect = value; OnPropertyChanged(nameof(ActiveEffect)); } }

        public List<string> Effects { get => effects; set { effects = value; OnPropertyChanged(nameof(Effects)); } }

        public uint Brightness { get => brightness; set { brightness = value; OnPropertyChanged(nameof(Brightness)); } }

        /// <summary>
        /// Holds a brush, which AVUtilityHelper's methods can convert to and from colour stops.
        /// </summary>
        public LinearGradientBrush SelectedGradient { get => selectedGradient; set { selectedGradient = value; OnPropertyChanged(nameof(SelectedGradient)); } }

        /// <summary>
        /// Only a new RzColor passes through this setter; editing the channels of the held one
        /// raises nothing.
        /// </summary>
        public RzColor Color { get => color; set { color = value; OnPropertyChanged(nameof(Color)); } }
    }
}
