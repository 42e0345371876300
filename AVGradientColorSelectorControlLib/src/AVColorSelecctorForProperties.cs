using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace AVGradientColorSelectorControlLib
{
    /// <summary>
    /// Colour picker of the gradient selector's popup: the current colour and a swatch for each preset colour.
    /// Setting Color, or binding it, only shows it; picking a swatch sets it (keeping a binding) and raises ColorChanged.
    /// </summary>
    public class AVColorSelecctorForProperties : UserControl
    {
        private readonly Rectangle current = new Rectangle { Width = 24, Height = 16 };
        private readonly WrapPanel presets = new WrapPanel();
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Color),
            typeof(AVColorSelecctorForProperties), new PropertyMetadata(default(Color),
                (d, e) => ((AVColorSelecctorForProperties)d).current.Fill = new SolidColorBrush((Color)e.NewValue)));

        public event EventHandler<ColorPicker.EventArgs<Color>> ColorChanged;

        public AVColorSelecctorForProperties()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(current);
            panel.Children.Add(presets);
            Content = panel;
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public void PopulatePreDefinedColors(List<Color> colors)
        {
            presets.Children.Clear();
            foreach (Color preset in colors)
            {
                Button swatch = new Button { Width = 16, Height = 16, Background = new SolidColorBrush(preset) };
                swatch.Click += (s, e) =>
                {
                    SetCurrentValue(ColorProperty, preset);
                    ColorChanged?.Invoke(this, new ColorPicker.EventArgs<Color>(preset));
                };
                presets.Children.Add(swatch);
            }
        }
    }
}
