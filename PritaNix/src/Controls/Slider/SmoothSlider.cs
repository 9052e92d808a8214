/*
 * Slider for scrubbing a media position that skips the base ValueChanged handling while the user
 * presses the mouse on it or drags its thumb. Each time that blocked state is assigned,
 * UpdateEvent fires with the new state. During a drag it rewrites the base slider's auto tooltip,
 * which holds the slider value, into minutes and seconds scaled by TotalMediaLength.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace PritaNix.Controls.Slider
{
    public class SmoothSlider : System.Windows.Controls.Slider
    {
        /// <summary>
        /// Cached reference to the base slider's private tooltip, read again after each completed
        /// drag.
        /// </summary>
        private ToolTip _autoToolTip;
        private bool _isUpdatePositionBlocked;
        public event SliderUpdateEvent UpdateEvent;

        public static readonly DependencyProperty TotalMediaLengthProperty = DependencyProperty.Register(
            nameof(TotalMediaLength), typeof(TimeSpan),
            typeof(SmoothSlider), new PropertyMetadata(TimeSpan.Zero)
         );
        public TimeSpan TotalMediaLength
        {
            get => (TimeSpan)GetValue(TotalMediaLengthProperty);
            set => SetValue(TotalMediaLengthProperty, value);
        }

        public string AutoToolTipFormat { get; set; }

        public bool IsUpdatePositionBlocked
        {
            get => _isUpdatePositionBlocked;
            protected set
            {
                _isUpdatePositionBlocked = value;
                // Fires on every assignment, even when the value does not change.
                OnRaiseUpdateEvent(IsUpdatePositionBlocked);
            }
        }

        public new ToolTip AutoToolTip
        {
            get
            {
                if (_autoToolTip == null)
                {
                    // Reads the base Slider's private tooltip through reflection; the result stays
                    // null until the base has created it.
                    var autoToolTipFieldInfo = typeof(System.Windows.Controls.Slider)
                        .GetField("_autoToolTip", BindingFlags.NonPublic | BindingFlags.Instance);
                    _autoToolTip = autoToolTipFieldInfo.GetValue(this) as ToolTip;
                }
                return _autoToolTip;
            }
            set => _autoToolTip = value;
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            IsUpdatePositionBlocked = false;
            base.OnThumbDragCompleted(e);
            // Dropping the cache makes the next drag read the field again.
            _autoToolTip = null;
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            IsUpdatePositionBlocked = true;
            base.OnThumbDragStarted(e);
            // Runs after the base call so that the content already holds the raw value to convert.
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            // The base call sets the tooltip content again on each move, so it is reformatted
            // after every move.
            FormatAutoToolTipContent();
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // While blocked, the value still changes but the base handling, and so the
            // ValueChanged event, is skipped.
            if (!IsUpdatePositionBlocked) base.OnValueChanged(oldValue, newValue);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            IsUpdatePositionBlocked = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            IsUpdatePositionBlocked = false;
            base.OnMouseUp(e);
        }

        private void FormatAutoToolTipContent()
        {
            // Without a tooltip placement the base slider has no tooltip to format.
            if (!string.IsNullOrEmpty(this.AutoToolTipFormat) && AutoToolTip != null)
            {
                // Formats only when TotalMediaLength is set or bound on this instance; otherwise
                // the raw number is left as is.
                if (this.ReadLocalValue(TotalMediaLengthProperty) != DependencyProperty.UnsetValue)
                {
                    // The content is read as a fraction of the length: content 0.5 with a length
                    // of 4 minutes gives 120 seconds, shown as 02:00.
                    var overallSeconds = double.Parse(AutoToolTip.Content.ToString()) * TotalMediaLength.TotalSeconds;

                    AutoToolTip.Content = TimeSpan.FromSeconds(overallSeconds).ToString(@"mm\:ss");
                }
            }
        }

        private void OnRaiseUpdateEvent(bool isBlocked)
        {
            if (UpdateEvent != null)
            {
                UpdateEvent(this, isBlocked);
            }
        }
    }
}
