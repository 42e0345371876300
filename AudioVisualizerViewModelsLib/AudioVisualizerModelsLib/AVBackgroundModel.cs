/*
 * Holds the background section's state for binding. Each setter stores the value and then calls
 * OnPropertyChanged with the property's name, even when the value is the same as before.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Contract.Common;
using Razer.Synapse3.ViewModelCommon;

namespace AudioVisualizerModelsLib
{
    /// <summary>The background section: the background and its choices, reactive flag, brightness, gradient and colour.</summary>
    public class AVBackgroundModel : ObservableObjectModel
    {
        private string activeBackground;
        /// <summary>
        /// Assigning a new list notifies listeners, but adding to the held list does not, since
        /// List&lt;T&gt; raises no change events.
        /// </summary>
        private List<string> backgrounds;
        private bool reactive;
        private uint brightness;
        private LinearGradientBrush selectedGradient;
        private RzColor color;

        public string ActiveBackground { get => activeBackground; set { activeBackground = value; OnPropertyChanged(nameof(ActiveBackground)); } }

        public List<string> Backgrounds { get => backgrounds; set { backgrounds = value; OnPropertyChanged(nameof(Backgrounds)); } }

        public bool Reactive { get => reactive; set { reactive = value; OnPropertyChanged(nameof(Reactive)); } }

        public uint Brightness { get => brightness; set { brightness = value; OnPropertyChanged(nameof(Brightness)); } }

        /// <summary>
        /// Holds the whole brush rather than its stops. AVUtilityHelper's methods convert such a
        /// brush to and from colour stops.
        /// </summary>
        public LinearGradientBrush SelectedGradient { get => selectedGradient; set { selectedGradient = value; OnPropertyChanged(nameof(SelectedGradient)); } }

        /// <summary>
        /// Assigning a new RzColor notifies listeners, but changing Red, Green or Blue on the held
        /// instance bypasses this setter.
        /// </summary>
        public RzColor Color { get => color; set { color = value; OnPropertyChanged(nameof(Color)); } }
    }
}
