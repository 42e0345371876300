/*
 * Slider that, while CheckForValidity is set, keeps its value inside its selection range. It also
 * records whether the thumb is being dragged and raises OnDragCompleted when a drag ends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AVGradientColorSelectorControlLib
{
    public class SelectionDependentSlider : Slider
    {
        private bool m_isBlocked;

        public bool CheckForValidity = true;
        public bool IsDragging = false;

        public event System.Action OnDragCompleted;

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            IsDragging = true;
            base.OnThumbDragStarted(e);
        }
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            IsDragging = false;
            base.OnThumbDragCompleted(e);

            if (OnDragCompleted != null)
                OnDragCompleted();
        }

        private double ValidateValue(double value)
        {


            // The ends 0 and 1 are exempt, so a stop can always sit at either end of the track.
            if (value > this.SelectionEnd && value != 1)
            {
                value = this.SelectionEnd;
            }

            if (value < this.SelectionStart && value != 0)
            {
                value = this.SelectionStart;
            }




            return value;
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {

            // Setting Value inside the handler triggers OnValueChanged again; the guard makes that
            // nested call return at once, and the base call then reports the clamped value.
            if (m_isBlocked)
                return;

            m_isBlocked = true;

            if (CheckForValidity)
            {

                this.Value = ValidateValue(newValue);

            }
            base.OnValueChanged(oldValue, Value);
            m_isBlocked = false;
        }

    }



}
