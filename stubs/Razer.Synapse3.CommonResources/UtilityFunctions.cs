// Stand-in for the helper functions of the host desktop program's framework, which is outside this project: its
// application-wide events (language change, closing), navigation history, visual-tree search, the UI settings folder
// and the gradient helpers of its colour controls. The second spelling of the root namespace shares the same events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Razer.Synapse3.ColorControlModel;

namespace Razer.Synapse3.Common
{
    public static class UtilityFunctions
    {
        /// <summary>Both raised by the host: another language picked, and the host closing.</summary>
        public static event Action LanguageChange;

        public static event Action AppClosing;

        /// <summary>Menu item name -> module code of each loaded plug-in, filled by the host.</summary>
        public static Dictionary<string, int> pluginListDictionary = new Dictionary<string, int>();

        /// <summary>
        /// Adds the entry as the current one; an ordinary change (-1) drops the entries ahead of the current one
        /// first. Nothing is added while the history itself is replaying a back/forward move.
        /// </summary>
        public static void TraceAndUpdateUserNavigationHistory(UserNavigationModel item, int isBackForward)
        {
            UserNavigationHistory history = UserNavigationHistory.GetInstance();
            if (history.IsHistoryUpdate)
            {
                return;
            }
            int current = history.Entries.FindIndex(e => e.IsCurrent);
            if (isBackForward == -1 && current >= 0)
            {
                history.Entries.RemoveRange(current + 1, history.Entries.Count - current - 1);
            }
            history.Entries.ForEach(e => e.IsCurrent = false);
            item.IsCurrent = true;
            history.Entries.Add(item);
        }

        public static T FindElementByName<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null)
            {
                return null;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child is T element && element.Name == name ? element : FindElementByName<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>Two gradients are the same when their stops have the same colours at the same offsets.</summary>
        public static bool ComapreGradients(LinearGradientBrush first, LinearGradientBrush second)
        {
            if (first == null || second == null || first.GradientStops.Count != second.GradientStops.Count)
            {
                return false;
            }
            return first.GradientStops.Zip(second.GradientStops, (a, b) => a.Color == b.Color && Math.Abs(a.Offset - b.Offset) < 0.001).All(x => x);
        }

        /// <summary>The folder of the host's UI settings files: here, the folder the host's assemblies run from.</summary>
        public static string GetUISettingsPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        }

        /// <summary>Serializes the item once and drops the result.</summary>
        public static void DummySerialize(object item)
        {
            new XmlSerializer(item.GetType()).Serialize(Stream.Null, item);
        }

        /// <summary>A horizontal gradient of the stops; null when there are none.</summary>
        public static LinearGradientBrush ToGradient(List<RzPatternStop> stops)
        {
            if (stops == null || stops.Count == 0)
            {
                return null;
            }
            LinearGradientBrush brush = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
            foreach (RzPatternStop stop in stops)
            {
                brush.GradientStops.Add(new GradientStop(ConvertStringToColor(stop.Color), stop.Offset));
            }
            return brush;
        }

        public static List<Color> GetAdvancedPresetColors()
        {
            return new List<Color> { Colors.Red, Colors.Orange, Colors.Yellow, Colors.Lime, Colors.Cyan, Colors.Blue, Colors.Magenta, Colors.White };
        }

        /// <summary>"AARRGGBB" hex to a colour.</summary>
        public static Color ConvertStringToColor(string argb)
        {
            return (Color)ColorConverter.ConvertFromString("#" + argb);
        }
    }
}

namespace Ixtelin.Synapse3.Common
{
    public static class UtilityFunctions
    {
        public static event Action LanguageChange
        {
            add { Razer.Synapse3.Common.UtilityFunctions.LanguageChange += value; }
            remove { Razer.Synapse3.Common.UtilityFunctions.LanguageChange -= value; }
        }

        public static event Action AppClosing
        {
            add { Razer.Synapse3.Common.UtilityFunctions.AppClosing += value; }
            remove { Razer.Synapse3.Common.UtilityFunctions.AppClosing -= value; }
        }
    }
}
