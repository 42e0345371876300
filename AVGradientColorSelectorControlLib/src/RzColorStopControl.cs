/*
 * Edits a LinearGradientBrush as a row of sliders on a 0–1 track, one per gradient stop, which can
 * be moved, added, deleted and recolored. Setting ActiveGradient rebuilds the sliders. Moves and
 * recolors rebuild _ActiveGradient as a new horizontal brush through UpdateGradientFill.
 * UpdateSliderRanges gives every slider a selection range bounded by its neighbours, which
 * SelectionDependentSlider uses to clamp values so stops keep their order and spacing.
 * OnSelectedStopChanged reports a new selected stop and OnPatternChanged an edited gradient, which
 * is held back during drags. IsNullPropertyValue shows a single grey placeholder stop and disables
 * the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using Razer.Synapse3.Common;
using Razer.Synapse3.Logging;
namespace AVGradientColorSelectorControlLib
{
    /// <summary>
    /// Interaction logic for RzColorStopControl.xaml
    /// </summary>
    /// 

    public partial class RzColorStopControl : UserControl
    {
        /// <summary>
        /// Sliders in the order of the stops they were built from, which UpdateSliderRanges treats
        /// as left-to-right order.
        /// </summary>
        private List<Slider> _Sliders = new List<Slider>();
        /// <summary>
        /// Selected slider; the ActiveGradient setter clears it so the rebuild selects the first
        /// slider.
        /// </summary>
        private Slider _ActiveSlider;
        /// <summary>
        /// Starts as an empty brush, so EnableAddButton can read its stop count before any gradient
        /// is assigned.
        /// </summary>
        private LinearGradientBrush _ActiveGradient = new LinearGradientBrush();
        /// <summary>
        /// Minimum gap between neighbouring stops, as a fraction of the track. The 0.1 default is
        /// replaced when the first slider loads: a thumb 11 wide gives round(16) = 16, and on a
        /// control 320 wide that is 0.05.
        /// </summary>
        private double _SliderRangeOffset = 0.1;
        private static int _MaximumStops = 7;
        /// <summary>
        /// A stop is added only when half the gap is at least this value, so the gap must be 0.16
        /// or wider.
        /// </summary>
        private static double _AddMinimumSpace = 0.08;
        private bool _IsNullPropertyValue = false;

        #region constructors
        public RzColorStopControl()
        {
            InitializeComponent();
        }

        #endregion

        #region dependency properties

        /// <summary>
        /// Null is ignored. A new brush rebuilds the sliders and raises OnSelectedStopChanged but
        /// not OnPatternChanged. After edits, the getter returns the new brush built by
        /// UpdateGradientFill, not the instance that was assigned.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public LinearGradientBrush ActiveGradient
        {
            get
            {
                return _ActiveGradient;
            }
            set
            {
                if (value != null)
                {

                    _ActiveGradient = value;
                    _ActiveSlider = null;
                    GenerateColorStopsBasedOnGradient(_ActiveGradient);
                    if (OnSelectedStopChanged != null)
                        OnSelectedStopChanged(this, new System.EventArgs());

                }

            }
        }



        #endregion

        #region private functions
        /// <summary>
        /// Replaces all sliders. The fill is set inside the loop, so a brush with no stops leaves
        /// the previous fill in place.
        /// </summary>
        private void GenerateColorStopsBasedOnGradient(LinearGradientBrush brush)
        {

            gridStops.Children.Clear();
            _Sliders.Clear();
            foreach (GradientStop stop in brush.GradientStops)
            {
                Slider slider = GenerateSlider(stop.Offset, stop.Color);


                _Sliders.Add(slider);
                gridStops.Children.Add(slider);

                boxGradient.Fill = brush;
                // The one-shot Loaded measuring hook goes on the first slider only when nothing
                // was selected before the rebuild; removing it before adding keeps it from being
                // attached twice.
                if (_ActiveSlider == null)
                {
                    _ActiveSlider = slider;
                    _ActiveSlider.Loaded -= new RoutedEventHandler(_ActiveSlider_Loaded);
                    _ActiveSlider.Loaded += new RoutedEventHandler(_ActiveSlider_Loaded);
                }

                slider.GotFocus += new RoutedEventHandler(slider_GotFocus);

            }
            SelectFirstSlider();
            UpdateSliderRanges();

        }

        /// <summary>
        /// Validation stays off while Value is set, because the default selection range is 0–0,
        /// which would clamp a value such as 0.5 down to 0. ValueChanged is hooked after the
        /// initializer, so building a slider raises no change.
        /// </summary>
        private SelectionDependentSlider GenerateSlider(double stopvalue, Color color)
        {
            SelectionDependentSlider slider = new SelectionDependentSlider() { CheckForValidity = false, Minimum = 0, Maximum = 1, Value = stopvalue, Foreground = new SolidColorBrush(color), IsSelectionRangeEnabled = true };
            slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(slider_ValueChanged);
            slider.OnDragCompleted += Slider_OnDragCompleted;
            slider.CheckForValidity = true;
            return slider;
        }

        /// <summary>
        /// Drag moves do not raise OnPatternChanged from ValueChanged, so it is raised once here
        /// when the drag ends.
        /// </summary>
        void Slider_OnDragCompleted()
        {
            if (OnPatternChanged != null)
                OnPatternChanged(this, new EventArgs());

        }





        void SelectFirstSlider()
        {
            if (_Sliders.Count > 0)
            {
                SelectSlider(_Sliders[0]);
            }
        }

        void _ActiveSlider_Loaded(object sender, RoutedEventArgs e)
        {

            // Reads the Track template part, so the template must already be applied; this hook
            // runs once and then removes itself.
            Track track = _ActiveSlider.Template.FindName("PART_Track", _ActiveSlider) as Track;
            if (track != null)
            {
                double sliderTrackWidth = Math.Round(track.Thumb.ActualWidth + 5, 0, MidpointRounding.ToEven);

                _SliderRangeOffset = sliderTrackWidth / this.ActualWidth;


            }
            _ActiveSlider.Loaded -= _ActiveSlider_Loaded;
        }

        /// <summary>
        /// An inner slider may move between the previous slider's value plus the offset and the
        /// next slider's value minus the offset. For values 0, 0.5 and 1 with offset 0.1: the
        /// middle slider gets 0.1–0.9, the first 0–0.4 and the last 0.6–1. A single slider keeps
        /// 0–1.
        /// </summary>
        void UpdateSliderRanges()
        {
            double firstsliderrangeend = 1;
            double lastsliderrangestart = 0;

            for (int i = 1; i < _Sliders.Count - 1; i++)
            {

                if (i == 1)
                    firstsliderrangeend = _Sliders[i].Value;
                _Sliders[i].SelectionStart = _Sliders[i - 1].Value + _SliderRangeOffset;


                _Sliders[i].SelectionEnd = _Sliders[i + 1].Value - _SliderRangeOffset;

                lastsliderrangestart = _Sliders[i].Value;
            }

            if (_Sliders.Count > 0)
            {
                _Sliders[0].SelectionStart = 0;
                _Sliders[0].SelectionEnd = 1;
            }


            if (_Sliders.Count > 1)
            {

                _Sliders[0].SelectionEnd = firstsliderrangeend - _SliderRangeOffset;
                _Sliders[_Sliders.Count - 1].SelectionStart = lastsliderrangestart + _SliderRangeOffset;
                _Sliders[_Sliders.Count - 1].SelectionEnd = 1;

            }

            // With two sliders the loop does not run, so the defaults of 1 and 0 are replaced with
            // ranges computed from the two actual values.
            if (_Sliders.Count == 2)
            {
                _Sliders[0].SelectionEnd = _Sliders[1].Value - _SliderRangeOffset;
                _Sliders[1].SelectionStart = _Sliders[0].Value + _SliderRangeOffset;
                _Sliders[1].SelectionEnd = 1;
            }


            int index = _Sliders.IndexOf(_ActiveSlider);

            // If the selected slider has reached its right neighbour's range end, it is moved back
            // to one offset before that neighbour and its own range is collapsed to that point.
            // Setting Value re-enters this method through ValueChanged.
            if (index != -1 && index != _Sliders.Count - 1)
            {
                if (_ActiveSlider.Value >= _Sliders[index + 1].SelectionEnd)
                {
                    double sliderval = _Sliders[index + 1].Value - _SliderRangeOffset;
                    _ActiveSlider.Value = sliderval;
                    _ActiveSlider.SelectionStart = sliderval;
                    _ActiveSlider.SelectionEnd = sliderval;
                }
            }

            // Same correction against the left neighbour's range start.
            if (index != -1 && index != 0)
            {
                if (_ActiveSlider.Value <= _Sliders[index - 1].SelectionStart)
                {
                    double sliderval = _Sliders[index - 1].Value + _SliderRangeOffset;
                    _ActiveSlider.Value = sliderval;
                    _ActiveSlider.SelectionStart = sliderval;
                    _ActiveSlider.SelectionEnd = sliderval;
                }
            }

            EnableAddButton();
            EnableDeleteButton();

        }

        /// <summary>
        /// Builds a new left-to-right brush from the sliders' values and colors in list order,
        /// skipping sliders whose foreground is not a SolidColorBrush. The instance held by callers
        /// of the getter is therefore never modified.
        /// </summary>
        void UpdateGradientFill()
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0.5);
            brush.EndPoint = new Point(1, 0.5);

            foreach (Slider slider in _Sliders)
            {
                SolidColorBrush stopBrush = slider.Foreground as SolidColorBrush;
                {
                    if (stopBrush != null)
                    {
                        brush.GradientStops.Add(new GradientStop(stopBrush.Color, slider.Value));
                    }
                }
            }

            _ActiveGradient = brush;

            boxGradient.Fill = _ActiveGradient;

        }

        /// <summary>
        /// Ranges are updated before the fill. Programmatic changes raise OnPatternChanged each
        /// time; drags raise it only on completion.
        /// </summary>
        void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateSliderRanges();
            UpdateGradientFill();

            if (OnPatternChanged != null && (sender as SelectionDependentSlider).IsDragging == false)
            {
                OnPatternChanged(this, new EventArgs());
            }
        }


        /// <summary>
        /// All tags are cleared so only the focused slider stays marked, and the host is told so it
        /// can show that stop's color.
        /// </summary>
        void slider_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (Slider sld in _Sliders)
            {
                sld.Tag = "";
            }
            SelectSlider(sender as Slider);
            if (OnSelectedStopChanged != null)
                OnSelectedStopChanged(this, new System.EventArgs());


        }


        #endregion

        #region events

        public event EventHandler OnSelectedStopChanged;
        public event EventHandler OnPatternChanged;

        /// <summary>
        /// Tries to add a stop halfway between the selected stop and the next stop, or 1.0 when the
        /// selected stop is last. The new stop takes the selected stop's color, is selected, and
        /// the new pattern is raised as a delete's is.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            double startStopValue = 0;
            double endStopValue = 1;
            if (_ActiveSlider != null)
            {

                startStopValue = _ActiveSlider.Value;


                int index = _Sliders.IndexOf(_ActiveSlider);

                if (index < _Sliders.Count - 1)
                    endStopValue = _Sliders[index + 1].Value;

                // For example, a selected stop at 0.2 and a next stop at 0.6 give a half-gap of
                // 0.2, which is at least 0.08, so a stop is inserted at 0.4.
                double rangeDistance = (endStopValue - startStopValue) / 2;

                if (rangeDistance >= _AddMinimumSpace)
                {
                    index = index + 1;
                    LinearGradientBrush cloned = _ActiveGradient.Clone();
                    cloned.GradientStops.Insert(index, new GradientStop((_ActiveSlider.Foreground as SolidColorBrush).Color, startStopValue + rangeDistance));
                    // The setter rebuilds the sliders from the clone, so _Sliders[index] is the
                    // slider of the inserted stop.
                    ActiveGradient = cloned;
                    SelectSlider(_Sliders[index]);
                    if (OnSelectedStopChanged != null)
                        OnSelectedStopChanged(this, new System.EventArgs());
                    if (OnPatternChanged != null)
                        OnPatternChanged(this, new EventArgs());


                }
                else
                {
                    // Fallback when the gap after the selected stop is too narrow: it scans the
                    // gaps from 0 up to each stop and inserts into the first one wide enough,
                    // using the color of the stop after the gap. Stops at 0.3 and 0.35 give a new
                    // stop at 0.15 before the first one. If no gap qualifies, nothing is added.
                    startStopValue = 0;

                    for (int i = 0; i < _Sliders.Count; i++)
                    {
                        endStopValue = _Sliders[i].Value;
                        rangeDistance = (endStopValue - startStopValue) / 2;
                        if (rangeDistance >= _AddMinimumSpace)
                        {
                            LinearGradientBrush cloned = _ActiveGradient.Clone();
                            cloned.GradientStops.Insert(i, new GradientStop((_Sliders[i].Foreground as SolidColorBrush).Color, startStopValue + rangeDistance));
                            ActiveGradient = cloned;
                            SelectSlider(_Sliders[i]);
                            if (OnSelectedStopChanged != null)
                                OnSelectedStopChanged(this, new System.EventArgs());
                            if (OnPatternChanged != null)
                                OnPatternChanged(this, new EventArgs());
                            break;


                        }
                        startStopValue = endStopValue;

                    }

                    UpdateSliderRanges();

                }

                


                
                EnableAddButton();
                EnableDeleteButton();

                
            }
        }





        #endregion

        /// <summary>
        /// The previous slider returns to white with an empty tag; the new one is shown in lime and
        /// tagged "selected". Passing null only clears the selection.
        /// </summary>
        private void SelectSlider(Slider slider)
        {
            if (_ActiveSlider != null)
            {
                _ActiveSlider.Background = Brushes.White;
                _ActiveSlider.Tag = "";
            }
            _ActiveSlider = slider;

            if (_ActiveSlider != null)
            {
                _ActiveSlider.Background = Brushes.Lime;
                _ActiveSlider.Tag = "selected";
            }

        }


        #region stopColor

        /// <summary>
        /// Setting recolors the selected stop, rebuilds the fill and raises OnPatternChanged; it
        /// does nothing when no stop is selected.
        /// </summary>
        public Color StopColorValue
        {
            set
            {
                if (_ActiveSlider != null)
                {
                    _ActiveSlider.Foreground = new SolidColorBrush(value);
                    UpdateGradientFill();
                    if (OnPatternChanged != null)
                        OnPatternChanged(this, new EventArgs());

                }
            }

            get
            {

                if (_ActiveSlider != null)
                {
                    return (_ActiveSlider.Foreground as SolidColorBrush).Color;

                }
                else
                {
                    return Colors.Transparent;
                }
            }

        }


        #endregion

        #region RemoveStop

        /// <summary>
        /// Delete is enabled only with more than one slider, so at least one stop remains. The
        /// first slider becomes selected, and ranges are recomputed from the remaining values.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_ActiveSlider != null)
            {
                _Sliders.Remove(_ActiveSlider);
                gridStops.Children.Remove(_ActiveSlider);
                UpdateGradientFill();
                EnableAddButton();
                EnableDeleteButton();
                SelectFirstSlider();
                UpdateSliderRanges();

                if (OnPatternChanged != null)
                    OnPatternChanged(this, new EventArgs());


            }
        }

        private void EnableAddButton()
        {
            // In null-value mode _ActiveGradient is unchanged, so the flag and not the stop count
            // is what disables the control.
            if (_ActiveGradient.GradientStops.Count == 0 || IsNullPropertyValue)
            {
                btnAdd.IsEnabled = false;
                IsEnabled = false;


                
            }
            else
            {
                IsEnabled = true;
                // The add button is disabled once 7 sliders exist.
                btnAdd.IsEnabled = _Sliders.Count < _MaximumStops;

            }

           
        }

        private void EnableDeleteButton()
        {
            btnDelete.IsEnabled = _Sliders.Count > 1;
        }
        #endregion

        #region IsNullPropertyValue
        public bool IsNullPropertyValue
        {
            get
            {
                return _IsNullPropertyValue;
            }
            // Null-value mode shows a single grey stop. It rebuilds the sliders without touching
            // _ActiveGradient, so turning the mode off restores the previous fill and stops.
            set
            {
                _IsNullPropertyValue = value;
                if (_IsNullPropertyValue == true)
                {
                    boxGradient.Fill = new SolidColorBrush(UtilityFunctions.ConvertStringToColor("FF2D2D2D"));

                    LinearGradientBrush nullValueGradient = new LinearGradientBrush();
                    nullValueGradient.StartPoint = new Point(0, 0.5);
                    nullValueGradient.EndPoint = new Point(1, 0.5);
                    nullValueGradient.GradientStops.Add(new GradientStop(UtilityFunctions.ConvertStringToColor("FF2D2D2D"), 0));
                    // The rebuild runs UpdateSliderRanges and then EnableAddButton, which sees the
                    // flag and disables the control.
                    GenerateColorStopsBasedOnGradient(nullValueGradient);




                }
                else
                {
                    boxGradient.Fill = _ActiveGradient;
                    // Rebuilding from the kept gradient re-enables the control unless that
                    // gradient has no stops.
                    GenerateColorStopsBasedOnGradient(_ActiveGradient);
                }
            }
        }
        #endregion


    }
}
