// Stand-in for the colour-control model of the host desktop program's framework, which is outside this project:
// preset gradient patterns read from PresetPatterns.xml (<Pattern Name="..."><Stop Offset="0..1" Color="AARRGGBB"/>
// ...</Pattern>), the list entries of the gradient selector, and the colour picker's event arguments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace Razer.Synapse3.ColorControlModel
{
    public enum EffectType
    {
    }

    public class RzPatternStop
    {
        public double Offset { get; set; }
        public string Color { get; set; }
    }

    public class RzPresetPattern
    {
        public string Name { get; set; }
        public List<RzPatternStop> Pattern { get; set; } = new List<RzPatternStop>();
    }

    public static class RzConverter
    {
        /// <summary>The pattern of one element; null when it has no stops or a stop can't be read.</summary>
        public static RzPresetPattern ToPresetPattern(XElement element)
        {
            try
            {
                List<RzPatternStop> stops = element.Elements("Stop").Select(s => new RzPatternStop
                {
                    Offset = double.Parse((string)s.Attribute("Offset"), CultureInfo.InvariantCulture),
                    Color = (string)s.Attribute("Color")
                }).ToList();
                return stops.Count == 0 ? null : new RzPresetPattern { Name = (string)element.Attribute("Name"), Pattern = stops };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Razer.Synapse3.GradientType
{
    public class GradientType : INotifyPropertyChanged
    {
        private LinearGradientBrush color;

        public event PropertyChangedEventHandler PropertyChanged;

        public LinearGradientBrush Color
        {
            get => color;
            set
            {
                color = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Color)));
            }
        }

        public bool IsCustom { get; set; }
    }
}

namespace ColorPicker
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
