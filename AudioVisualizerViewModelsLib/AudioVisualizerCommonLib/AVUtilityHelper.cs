/*
 * Converts between the settings' colour stops, with Marker 0 to 100 along the gradient, and
 * horizontal WPF gradient brushes, and supplies a red-green-blue default. A marker m becomes the
 * brush offset m/100, and an offset becomes the marker round(offset × 100), so a whole marker
 * survives the round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Contract.AudioVisualizerLib;
using Contract.Common;

namespace AudioVisualizerCommonLib
{
    /// <summary>
    /// Colour stops of the settings (Marker 0..100 along the gradient) to and from the UI's horizontal gradients.
    /// </summary>
    public static class AVUtilityHelper
    {
        /// <summary>Red, green and blue at the start, middle and end.</summary>
        public static void GetDefaultColorStops(ref List<ColorStop> colorStops)
        {
            // Replaces the caller's list through ref rather than filling it, so another holder of
            // the old list keeps it as it was.
            colorStops = new List<ColorStop>
            {
                new ColorStop { Marker = 0, Color = new RzColor { Red = 0xff } },
                new ColorStop { Marker = 50, Color = new RzColor { Green = 0xff } },
                new ColorStop { Marker = 100, Color = new RzColor { Blue = 0xff } }
            };
        }

        public static LinearGradientBrush GetGradientColor(List<ColorStop> colorStops)
        {
            // Start and end points at mid-height run the gradient from left to right.
            LinearGradientBrush brush = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
            foreach (ColorStop stop in colorStops)
            {
                // Stops are added in list order, so marker 50 becomes offset 0.5, and an empty
                // list gives a brush with no stops.
                brush.GradientStops.Add(new GradientStop(Color.FromRgb(stop.Color.Red, stop.Color.Green, stop.Color.Blue), stop.Marker / 100.0));
            }
            return brush;
        }

        public static void GetColorStopsFromGradient(ref List<ColorStop> colorStops, LinearGradientBrush gradient)
        {
            // A null gradient gives an empty list. Each offset is clamped to 0..1, scaled and
            // rounded half to even: 1.2 gives 100, 0.333 gives 33, and 0.125 gives 12.5 and then
            // 12. Alpha is dropped.
            colorStops = gradient == null ? new List<ColorStop>() : gradient.GradientStops.Select(s => new ColorStop
            {
                Marker = (uint)Math.Round(Math.Max(0, Math.Min(1, s.Offset)) * 100),
                Color = new RzColor { Red = s.Color.R, Green = s.Color.G, Blue = s.Color.B }
            }).ToList();
        }
    }
}
