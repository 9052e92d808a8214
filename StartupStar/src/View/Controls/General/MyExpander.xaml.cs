/*
 * Animates a panel from the control's template open and closed, along its height or its width.
 * Setting DetailsVisibility runs OpenClose through the property callback. Closing animates the
 * panel from its actual size down to zero. Opening makes the panel visible and sets its size to
 * NaN so that layout sizes it, and OSizeChanged animates the resulting size change from the
 * previous size to the new one. When an animation completes, the size is either freed again or, at
 * zero, the panel is collapsed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Controls.General
{
    /// <summary>
    /// Interaktionslogik für MyExpander.xaml
    /// </summary>
    public partial class MyExpander
    {
        #region AnimationDirection  

        public enum Direction
        {
            Vertikal,
            Horizontal
        }

        public Direction AnimationDirection { get; set; }

        #endregion

        #region TimeForAnimation
        public double TimeForAnimation
        {
            get { return _timeForAnimation; }
            set { _timeForAnimation = value; }
        }

        /// <summary>
        /// Seconds of animation per 100 units of size change, so the duration grows with the
        /// distance the panel moves.
        /// </summary>
        private double _timeForAnimation = 0.15;

        /// <summary>
        /// Stays true until the content panel is first found in the template, so the one-time setup
        /// runs only once.
        /// </summary>
        private bool firstFind = true;

        #endregion


        public MyExpander()
        {
            InitializeComponent();

            DetailsVisibility = false;
            SizeChanged += OSizeChanged;

            AnimationDirection = Direction.Vertikal;
        }

        public static readonly DependencyProperty DetailsVisibilityProperty =
            DependencyProperty.Register("DetailsVisibility", typeof(bool), typeof(MyExpander),
                new PropertyMetadata(PropertyChangedCallback));

        public bool DetailsVisibility
        {
            get { return (bool)GetValue(DetailsVisibilityProperty); }
            set { SetValue(DetailsVisibilityProperty, value); }
        }

        protected void OSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Until the template is applied, the panel is not found and nothing happens.
            if (Template.FindName("MyExpanderContent", MyExpanderHead) is DockPanel dock)
            {
                if (firstFind)
                {
                    if (AnimationDirection == Direction.Horizontal)
                    {
                        dock.Width = 0;
                    }

                    if (AnimationDirection == Direction.Vertikal)
                    {
                        dock.Height = 0;
                    }

                    // From here on, size changes of the panel itself drive the animation instead
                    // of size changes of the control.
                    dock.SizeChanged += OSizeChanged;
                    SizeChanged -= OSizeChanged;
                    firstFind = false;
                }

                // Only a panel with no fixed or animated height (NaN) is animated, which is the
                // case after opening has cleared it.
                if (AnimationDirection == Direction.Vertikal && double.IsNaN(dock.Height))
                {
                    if (e.HeightChanged)
                        AnimateFromTo(e.PreviousSize.Height, e.NewSize.Height, dock);
                }

                if (AnimationDirection == Direction.Horizontal && double.IsNaN(dock.Width))
                {
                    if (e.WidthChanged)
                        AnimateFromTo(e.PreviousSize.Width, e.NewSize.Width, dock);
                }
            }
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as MyExpander)?.OpenClose();
        }

        private void OpenClose()
        {
            if (Template.FindName("MyExpanderContent", MyExpanderHead) is DockPanel dock)
            {
                if (!DetailsVisibility)
                {
                    // The panel closes from its current rendered size, so a panel that is still
                    // opening closes from wherever it has reached.
                    AnimateFromTo(AnimationDirection == Direction.Vertikal ? dock.ActualHeight : dock.ActualWidth, 0, dock);
                }
                else
                {
                    // A closed panel is collapsed: it is shown again, so that it takes its size
                    // and the size change animates the opening.
                    dock.Visibility = Visibility.Visible;
                    if (AnimationDirection == Direction.Vertikal)
                    {
                        // Removing the running animation lets the NaN local value take effect, so
                        // layout gives the panel its natural size.
                        dock.BeginAnimation(AnimationDirection == Direction.Vertikal ? HeightProperty : WidthProperty, null);
                        dock.Height = double.NaN;
                    }
                    else
                    {
                        dock.BeginAnimation(AnimationDirection == Direction.Vertikal ? HeightProperty : WidthProperty, null);
                        dock.Width = double.NaN;
                    }
                }
            }
        }

        private void AnimateFromTo(double from, double to, DockPanel dock)
        {
            // With the default 0.15 and a change from 0 to 200, dur = 0.15 / 100 * 200 = 0.3
            // seconds; changes smaller than about 67 units get the 0.101 second minimum.
            var dur = _timeForAnimation / 100 * (from > to ? from - to : to - from);
            var ani = new DoubleAnimation() { From = from, To = to, Duration = TimeSpan.FromSeconds(dur > 0.101 ? dur : 0.101) };

            dock.Visibility = Visibility.Visible;

            ani.Completed += (s, e) => { aniCompleted(dock); };

            // The old animation is cleared first so that the new one starts from the given value
            // instead of continuing the old one.
            dock.BeginAnimation(AnimationDirection == Direction.Vertikal ? HeightProperty : WidthProperty, null);
            dock.BeginAnimation(AnimationDirection == Direction.Vertikal ? HeightProperty : WidthProperty, ani);
        }

        private void aniCompleted(DockPanel dock)
        {
            // An opened panel gets its size freed to NaN again, so that later content changes
            // resize it and OSizeChanged animates them.
            if (AnimationDirection == Direction.Vertikal)
            {
                if (dock.Height != 0)
                {
                    dock.BeginAnimation(AnimationDirection == Direction.Vertikal ? HeightProperty : WidthProperty, null);
                    dock.Height = double.NaN;
                }
            }

            if (AnimationDirection == Direction.Horizontal)
            {
                if (dock.Width != 0)
                {
                    dock.BeginAnimation(AnimationDirection == Direction.Vertikal ? HeightProperty : WidthProperty, null);
                    dock.Width = double.NaN;
                }
            }

            // A panel animated to zero size in its direction is collapsed.
            if ((AnimationDirection == Direction.Vertikal ? dock.Height : dock.Width) == 0)
            {
                dock.Visibility = Visibility.Collapsed;
            }
        }
    }
}
