/*
 * Shows the active gradient brush, offers a list of preset gradients read from an XML file, and
 * keeps an inner stop editor (selectorColorStops) in step with it. On Loaded, the patterns are
 * parsed, turned into frozen brushes in RzPresetPatterns, bound to the list, and the matching
 * pattern is handed to the editor. Setting the ActiveGradient dependency property runs
 * OnGradChanged and then OnGradientChanged, which updates the preview, raises GradientChanged and
 * selects the matching list entry or a single custom entry. Edits come back from the editor
 * through selectorColorStops_OnPatternChanged, with callfromPatternChanged guarding against
 * pushing the same gradient straight back.
 */
using Razer.Synapse3.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.IO;
using Razer.Synapse3.ColorControlModel;
using Razer.Synapse3.GradientType;
using Razer.Synapse3.Logging;


namespace AVGradientColorSelectorControlLib
{
    #region Interface

    /// <summary>
    /// Interaction logic for GradientColorSelectorControl.xaml
    /// </summary>
    public partial class GradientColorSelectorControl : UserControl
    {

        /// <summary>
        /// Raw patterns parsed from the file; LoadPresetPatterns fills it and SetPresetPatterns
        /// turns it into list entries.
        /// </summary>
        private List<RzPresetPattern> _PresetPatterns;
        public event EventHandler<GradientChangedArgs> GradientChanged;
        /// <summary>
        /// Items source of the preset list: preset entries have IsCustom false, and SelectPattern
        /// appends a custom entry only when none exists yet.
        /// </summary>
        ObservableCollection<GradientType> RzPresetPatterns;
        private EffectType objEffectType;
        /// <summary>
        /// True only while selectorColorStops_OnPatternChanged assigns ActiveGradient, so
        /// OnGradientChanged does not hand the gradient back to the editor that produced it; the
        /// editor's setter would rebuild its sliders and reset the selected stop.
        /// </summary>
        bool callfromPatternChanged = false;


        public EffectType ControlEffect
        {
            get
            {
                return objEffectType;
            }
            set
            {
                objEffectType = value;
            }
        }
        /// <summary>
        /// Only the collections are created here; the file is read in the Loaded handler, so each
        /// Loaded event reloads it and rebuilds the list.
        /// </summary>
        public GradientColorSelectorControl()
        {
            InitializeComponent();
            this.Loaded += GradientColorSelectorControl_Loaded;
            _PresetPatterns = new List<RzPresetPattern>();
            RzPresetPatterns = new ObservableCollection<GradientType>();
        }


        /// <summary>
        /// A change to IsMixValues swaps the mixed-values path for the normal gradient preview.
        /// </summary>
        void GradientColorSelectorControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsMixValues")
            {
                mainColorRect.Visibility = Visibility.Visible;
                MixValuePath.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The order matters: SelectPattern does nothing and returns null while the list is empty
        /// or ActiveGradient is null.
        /// </summary>
        void GradientColorSelectorControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadPresetPatterns();
            SetPresetPatterns(_PresetPatterns);
            PreDefinedPatternListList.ItemsSource = RzPresetPatterns;
            selectorColorStops.ActiveGradient = SelectPattern(true);
        }

        private void RemoveCutomPattern()
        {
            // The matches are copied to a list first, because removing items from the collection
            // while the Where query still enumerates it would throw.
            List<GradientType> removeList = RzPresetPatterns.Where(p => p.IsCustom == true).ToList();
            for (int i = 0; i < removeList.Count(); i++)
            {
                RzPresetPatterns.Remove(removeList[i]);
            }
        }

        /// <summary>
        /// Returns null when the list is empty or ActiveGradient is null, and an empty brush when
        /// ActiveGradient has no stops on a later call. On the first call with no stops,
        /// patternIndex stays 0, so item 0 is selected and its brush returned. A matching preset is
        /// selected and its brush returned. With no match, the custom entry takes ActiveGradient
        /// and the last item is selected.
        /// </summary>
        private System.Windows.Media.LinearGradientBrush SelectPattern(bool firstTime)
        {
            int patternIndex = 0;
            LinearGradientBrush grad = null;
            if (PreDefinedPatternListList.Items.Count > 0 && ActiveGradient != null)
            {
                if (ActiveGradient.GradientStops.Count > 0)
                {
                    patternIndex = GetpatternIndex(ActiveGradient);
                }
                else if (!firstTime)
                {
                    return new LinearGradientBrush();
                }
                if (patternIndex == -1)
                {
                    if (RzPresetPatterns.Any(p => p.IsCustom == true))
                    {
                        GradientType customPattern = RzPresetPatterns.Where(p => p.IsCustom == true).FirstOrDefault();
                        if (customPattern != null)
                            customPattern.Color = ActiveGradient;
                    }
                    else
                    {
                        RzPresetPatterns.Add(new GradientType() { Color = ActiveGradient, IsCustom = true });
                    }
                    // Custom entries are only ever appended after the presets, so the last item is
                    // the custom one.
                    PreDefinedPatternListList.SelectedIndex = PreDefinedPatternListList.Items.Count - 1;
                    grad = ActiveGradient;
                }
                else
                {
                    PreDefinedPatternListList.SelectedIndex = patternIndex;
                    grad = RzPresetPatterns[patternIndex].Color;
                }
            }
            return grad;
        }

        /// <summary>
        /// Uses the first entry whose brush the UtilityFunctions comparison reports equal, custom
        /// entry included; returns -1 when none matches.
        /// </summary>
        private int GetpatternIndex(LinearGradientBrush activeGradient)
        {
            foreach (var pattern in RzPresetPatterns)
            {
                if (UtilityFunctions.ComapreGradients(activeGradient, pattern.Color))
                {
                    return RzPresetPatterns.IndexOf(pattern);
                }
            }
            return -1;
        }

        private bool LoadPresetPatterns()
        {

            string path = string.Empty;
            // The file name is appended to the UI settings folder, and GetFullPath normalises the
            // combined path.
            path = System.IO.Path.GetFullPath(UtilityFunctions.GetUISettingsPath() + @"\PresetPatterns.xml");
            try
            {
                RzLogger.WriteLine("Loading patterns file: " + path);
                // Cleared before loading, so a missing or malformed file leaves no patterns;
                // patterns added before a failure inside the loop are kept.
                _PresetPatterns.Clear();
                XDocument doc = XDocument.Load(path);
                if (doc != null)
                {
                    foreach (XElement el in doc.Descendants("Pattern"))
                    {
                        // Elements that the converter returns as null are skipped.
                        RzPresetPattern pattern = RzConverter.ToPresetPattern(el);
                        if (pattern != null)
                        {
                            _PresetPatterns.Add(pattern);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                RzLogger.WriteLine("ERROR: Could not load patterns file : " + ex.Message);
            }
            // True when at least one pattern was read.
            return _PresetPatterns.Count > 0;
        }

        /// <summary>
        /// A null list leaves the entries unchanged. Otherwise every entry, the custom one
        /// included, is replaced by the converted presets, and patterns whose brush conversion
        /// gives null are dropped.
        /// </summary>
        private void SetPresetPatterns(List<RzPresetPattern> patterns)
        {
            if (patterns != null)
            {
                RzPresetPatterns.Clear();
                foreach (var item in patterns)
                {
                    UtilityFunctions.DummySerialize(item);
                    LinearGradientBrush brush = UtilityFunctions.ToGradient(item.Pattern);
                    if (brush != null)
                    {
                        // Frozen so a preset brush cannot be changed once it is assigned as
                        // ActiveGradient; the editor builds new brush instances for its edits.
                        brush.Freeze();
                        RzPresetPatterns.Add(new GradientType()
                        {
                            Color = brush,
                            IsCustom = false
                        });
                    }
                }
            }
        }

        #endregion


        #region Linear Gradient Property

        /// <summary>
        /// The change callback is OnGradChanged, which forwards changes to the instance.
        /// </summary>
        public static readonly DependencyProperty ActiveGradientProperty =
                                        DependencyProperty.Register("ActiveGradient",
                                         typeof(LinearGradientBrush),
                                         typeof(GradientColorSelectorControl),
                                         new PropertyMetadata(OnGradChanged));

        public LinearGradientBrush ActiveGradient
        {
            get { return (LinearGradientBrush)GetValue(ActiveGradientProperty); }
            set { SetValue(ActiveGradientProperty, value); }
        }

        private static void OnGradChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearGradientBrush grad = (LinearGradientBrush)e.NewValue;
            LinearGradientBrush oldGrad = (LinearGradientBrush)e.OldValue;
            // Only a different brush instance triggers the update.
            if (grad != oldGrad)
            {
                GradientColorSelectorControl ucColorSelector = (GradientColorSelectorControl)d;
                ucColorSelector.OnGradientChanged(grad);
            }
        }



        /// <summary>
        /// Null hides TransPath and leaves the modify stack as it was. A brush with no stops hides
        /// the modify stack. The GradientChanged event fires before the list selection is updated.
        /// </summary>
        private void OnGradientChanged(LinearGradientBrush grad)
        {
            mainColorRect.Fill = grad;
            if (grad != null)
            {
                if (grad.GradientStops.Count == 0)
                {
                    gradientModifyStack.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gradientModifyStack.Visibility = Visibility.Visible;
                }
                if (IsEnabled)
                {
                    TransPath.Visibility = Visibility.Visible;
                }
                else
                {
                    TransPath.Visibility = Visibility.Collapsed;
                }

            }
            else
            {
                TransPath.Visibility = Visibility.Collapsed;
            }

            OnGradientChanged(new GradientChangedArgs() { Brush = grad });
            SelectPattern(false);
            if (callfromPatternChanged == false)
            {
                // Skipped while the editor itself is the source, which keeps the editor's slider
                // selection intact.
                selectorColorStops.ActiveGradient = SelectPattern(false);
            }
            // Any DataContext brings the preview rectangle back in place of the mixed-values path.
            if (DataContext != null)
            {
                mainColorRect.Visibility = System.Windows.Visibility.Visible;
                MixValuePath.Visibility = System.Windows.Visibility.Collapsed;
            }
        }


        private void selectorColorStops_OnPatternChanged(object sender, EventArgs e)
        {
            // The flag must be set before the assignment because the dependency property callback,
            // and so OnGradientChanged, runs synchronously inside the setter.
            callfromPatternChanged = true;
            ActiveGradient = selectorColorStops.ActiveGradient;
            callfromPatternChanged = false;
        }
        #endregion

        #region predefined patterns

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            // Reads the brush from the item template's bdrColor border; a background that is not a
            // LinearGradientBrush yields null.
            Border itemBorder = item.Template.FindName("bdrColor", item) as Border;
            if (itemBorder != null)
            {
                ActiveGradient = itemBorder.Background as LinearGradientBrush;
                // The editor's setter ignores null, so a null brush leaves the editor unchanged.
                selectorColorStops.ActiveGradient = ActiveGradient;
            }
        }



        #endregion

        #region stopcolors

        private void PropertiesClrCtl_ColorChanged(object sender, ColorPicker.EventArgs<Color> e)
        {
            // The editor recolors its selected stop, rebuilds its fill and raises
            // OnPatternChanged, which flows back into ActiveGradient.
            selectorColorStops.StopColorValue = ((AVColorSelecctorForProperties)sender).Color;
        }

        #endregion

        #region Event fireres

        private void selectorColorStops_OnSelectedStopChanged(object sender, EventArgs e)
        {
            // Transparent when the editor has no selected stop.
            ColorSelector.Color = selectorColorStops.StopColorValue;
        }

        private void ColorBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            colorPopup.IsOpen = true;
            // The preset colors are reloaded each time the popup opens.
            ColorSelector.PopulatePreDefinedColors(UtilityFunctions.GetAdvancedPresetColors());
        }



      

        protected virtual void OnGradientChanged(GradientChangedArgs e)
        {
            // Copying the delegate first keeps a handler removed between the null check and the
            // call from causing a null reference.
            EventHandler<GradientChangedArgs> handler = GradientChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
    }

    public class GradientChangedArgs : EventArgs
    {
        /// <summary>
        /// Null when the active gradient was cleared.
        /// </summary>
        public LinearGradientBrush Brush { get; set; }
    }
}
