using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Contract.Common;

namespace AudioVisualizerCommonLib
{
    /// <summary>Shows a settings colour as a WPF colour (one way); no colour gives the default, transparent black.</summary>
    public class RzColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            RzColor color = value as RzColor;
            return color == null ? default(Color) : Color.FromRgb(color.Red, color.Green, color.Blue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
