/*
 * Shows one child of a canvas at a time and animates each switch by sliding the old child out and
 * the new one in. Setting View, or loading the panel, looks up a child by index, tag or name. The
 * first child found is placed at once, and later ones go through ShowContent, which turns the
 * attached PositionX/PositionY values (or child indices) into a Direction. Layout shrinks every
 * child to the panel size minus the four offsets and clips drawing to that inner rectangle, so
 * children parked or moving outside it stay invisible. The _currentSlide field is set only by
 * Show, and Hide leaves that child alone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;

namespace PritaNix.Controls.Panels {
    /// <summary>
    /// Children are positioned through the Canvas Left/Top properties, which the slide animations
    /// drive.
    /// </summary>
    public class SlideInPanel : Canvas {
        /// <summary>
        /// In SlideIn, Top and Bottom name the edge the new child enters from, while Left and Right
        /// name the way it moves: Left enters from the right edge, Right from the left edge.
        /// </summary>
        public enum Direction {
            Top,
            Left,
            Bottom,
            Right
        }

        #region DependencyProperty

        /// <summary>
        /// When set, View is compared with each child's Tag text; IndexBasedControlMatching takes
        /// precedence over it.
        /// </summary>
        public static readonly DependencyProperty TagBasedControlMatchingProperty = DependencyProperty.Register(
            "TagBasedControlMatching", typeof(bool), typeof(SlideInPanel), new PropertyMetadata(false));

        /// <summary>
        /// When set, View is parsed as a child index, and switching it on also forces
        /// AutoPositionChildren on.
        /// </summary>
        public static readonly DependencyProperty IndexBasedControlMatchingProperty = DependencyProperty.Register(
            "IndexBasedControlMatching", typeof(bool), typeof(SlideInPanel), new PropertyMetadata(false, OnIndexBasedControlMatchingChanged));

        /// <summary>
        /// Lets ShowContent fall back to child indices when the four positions sum to zero, as they
        /// do when none are set.
        /// </summary>
        public static readonly DependencyProperty AutoPositionChildrenProperty = DependencyProperty.Register(
            "AutoPositionChildren", typeof(bool), typeof(SlideInPanel), new PropertyMetadata(false));

        /// <summary>
        /// Decides which axis wins when a move changes both X and Y.
        /// </summary>
        public static readonly DependencyProperty HasYDirectionPriorityProperty = DependencyProperty.Register(
            "HasYDirectionPriority", typeof(bool), typeof(SlideInPanel), new PropertyMetadata(true));

        public static readonly DependencyProperty LoggerProperty = DependencyProperty.Register(
            "Logger", typeof(IAbLog), typeof(SlideInPanel), new PropertyMetadata(null));

        /// <summary>
        /// Key of the child to show; each change runs UpdateView through PropertyChangedCallback.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(string), typeof(SlideInPanel), new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Grid coordinates of a child; ShowContent slides by the sign of their difference, and a
        /// negative value takes that axis out of the decision.
        /// </summary>
        public static readonly DependencyProperty PositionXProperty =
            DependencyProperty.RegisterAttached("PositionXProperty", typeof(int), typeof(SlideInPanel));

        public static readonly DependencyProperty PositionYProperty =
            DependencyProperty.RegisterAttached("PositionYProperty", typeof(int), typeof(SlideInPanel));

        /// <summary>
        /// Slide duration in milliseconds, used by ShowContent for both halves of the transition.
        /// </summary>
        public static readonly DependencyProperty SlideTimeProperty  = DependencyProperty.Register(
            "SlideTime", typeof(int), typeof(SlideInPanel), new PropertyMetadata(400));

        #endregion DependencyProperty

        #region Properties

        public bool TagBasedControlMatching
        {
            get
            {
                return (bool)GetValue(TagBasedControlMatchingProperty);
            }

            set
            {
                SetValue(TagBasedControlMatchingProperty, value);
            }
        }

        public bool IndexBasedControlMatching
        {
            get
            {
                return (bool)GetValue(IndexBasedControlMatchingProperty);
            }

            set
            {
                SetValue(IndexBasedControlMatchingProperty, value);
            }
        }

        public bool AutoPositionChildren
        {
            get
            {
                return (bool)GetValue(AutoPositionChildrenProperty);
            }

            set
            {
                SetValue(AutoPositionChildrenProperty, value);
            }
        }

        public bool HasYDirectionPriority
        {
            get
            {
                return (bool)GetValue(HasYDirectionPriorityProperty);
            }

            set
            {
                SetValue(HasYDirectionPriorityProperty, value);
            }
        }

        public int SlideTime
        {
            get
            {
                return (int)GetValue(SlideTimeProperty);
            }

            set
            {
                SetValue(SlideTimeProperty, value);
            }
        }

        /// <summary>
        /// One easing instance is shared by every slide animation.
        /// </summary>
        public IEasingFunction EasingFunction { get; } = new SineEase();

        public IAbLog Logger
        {
            get
            {
                return (IAbLog)GetValue(LoggerProperty);
            }

            set
            {
                SetValue(LoggerProperty, value);
            }
        }

        /// <summary>
        /// Last clip rectangle applied, kept so UpdateMask only replaces Clip when the rectangle
        /// changes.
        /// </summary>
        private Rect _maskRect;

        /// <summary>
        /// Child shown now; set by Show, read by ShowContent as the source of a slide, and never
        /// hidden by Hide.
        /// </summary>
        private UIElement _currentSlide;

        /// <summary>
        /// Margins inside the panel: children are sized and clipped to the area left after
        /// subtracting them.
        /// </summary>
        private double _leftOffset;
        private double _rightOffset;
        private double _topOffset;
        private double _bottomOffset;

        /// <summary>
        /// Changing an offset refreshes the clip right away; child sizes follow only when measure
        /// and arrange next run.
        /// </summary>
        public double LeftOffset
        {
            get => _leftOffset;
            set {
                _leftOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double RightOffset
        {
            get => _rightOffset;
            set {
                _rightOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double TopOffset
        {
            get => _topOffset;
            set {
                _topOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double BottomOffset
        {
            get => _bottomOffset;
            set {
                _bottomOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public string View
        {
            get => (string)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        /// <summary>
        /// Only the switch to true is acted on; turning index matching off leaves
        /// AutoPositionChildren as it is.
        /// </summary>
        private static void OnIndexBasedControlMatchingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                ((SlideInPanel)d).AutoPositionChildren = true;
            }
        }

        #endregion Properties

        /// <summary>
        /// Stretching lets the panel take its parent's space, which ArrangeOverride then hands to
        /// the children; the first view is chosen on Loaded.
        /// </summary>
        public SlideInPanel() {
            VerticalAlignment   = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Loaded              += OnLoaded;

        }

        public static void SetPositionX(UIElement element, int value)
        {
            element.SetValue(PositionXProperty, value);
        }


        public static int GetPositionX(UIElement element)
        {
            return (int)element.GetValue(PositionXProperty);
        }

        public static void SetPositionY(UIElement element, int value)
        {
            element.SetValue(PositionYProperty, value);
        }


        public static int GetPositionY(UIElement element)
        {
            return (int)element.GetValue(PositionYProperty);
        }

        /// <summary>
        /// Expects a current slide, since it reads _currentSlide first; UpdateView only calls it
        /// once one is shown. Example with AutoPositionChildren and no positions set: current at
        /// index 1 and target at index 3 give source 1,1 and destination 3,3, so both differences
        /// are -2. With Y priority, GetDirection returns Bottom, and the new child rises from below
        /// while the old one leaves upward.
        /// </summary>
        public void ShowContent(UIElement element)
        {
            var sourceX = (int?)_currentSlide.GetValue(PositionXProperty);
            var sourceY = (int?)_currentSlide.GetValue(PositionYProperty);
            var destinationX = (int?)element.GetValue(PositionXProperty);
            var destinationY = (int?)element.GetValue(PositionYProperty);

            // The sum is zero when no positions are set, but also for values that cancel out, such
            // as 1 and -1.
            var fallbackMechanism = (AutoPositionChildren && sourceX + sourceY + destinationX + destinationY == 0);

            if (fallbackMechanism) {
                var internalSource = Children.IndexOf(_currentSlide);
                sourceX = internalSource;
                sourceY = internalSource;

                var internalDestination = Children.IndexOf(element);
                destinationX = internalDestination;
                destinationY = internalDestination;
            }

            if (!sourceX.HasValue || !destinationX.HasValue)
                throw new MissingFieldException(PositionXProperty.Name);
            if (!sourceY.HasValue || !destinationY.HasValue)
                throw new MissingFieldException(PositionYProperty.Name);

            // A negative position on either side makes that axis null, so it plays no part in the
            // direction. Otherwise the difference is source minus destination, so moving to a
            // lower coordinate gives a positive value.
            var directionX = sourceX < 0 || destinationX < 0 ? null : sourceX - destinationX;
            var directionY = sourceY < 0 || destinationY < 0 ? null : sourceY - destinationY;

            // Two children at the same spot, or with no usable axis, cannot be slid between.
            if ((directionX ?? 0) == 0 && (directionY ?? 0) == 0)
                throw new NotImplementedException("No support for sliding in no direction");

            var direction = GetDirection(directionX, directionY);
            if (direction == null)
                return;

            // SlideOut must run first: SlideIn calls Show, which replaces _currentSlide, so the
            // reversed order would slide out the new child instead of the old.
            SlideOut(_currentSlide, direction.Value, SlideTime);
            SlideIn(element, direction.Value, SlideTime);
        }


        /// <summary>
        /// Children are measured again against the space left inside the offsets, clamped at zero,
        /// while the base result is still what the panel reports as its own desired size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var result = base.MeasureOverride(availableSize);

            var size = new Size(Math.Max(0, availableSize.Width - LeftOffset - RightOffset),
                                Math.Max(0, availableSize.Height - TopOffset - BottomOffset));

            foreach (UIElement element in InternalChildren) {
                element.Measure(size);
            }

            return result;
        }

        /// <summary>
        /// After the base arrange places children at their Left/Top values, every child gets an
        /// explicit Width and Height equal to the inner area, and the clip is rebuilt for the final
        /// size. Example: 800 by 600 with offsets 10, 20, 5, 15 (left, right, top, bottom) gives
        /// children of 770 by 580.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var result = base.ArrangeOverride(finalSize);

            var size = new Size(Math.Max(0, result.Width - LeftOffset - RightOffset),
                                Math.Max(0, result.Height - TopOffset - BottomOffset));

            // Every child must be a FrameworkElement, or the cast in this loop throws.
            foreach (FrameworkElement element in InternalChildren) {
                element.Width  = size.Width;
                element.Height = size.Height;
            }

            UpdateMask(finalSize.Width, finalSize.Height);

            return result;
        }


        /// <summary>
        /// Each newly added child starts hidden and parked at double.MaxValue on both axes, far
        /// outside the clip, until SlideIn gives it a start position; removals are not handled
        /// here.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (!(visualAdded is UIElement)) return;
            UIElement element = (UIElement)visualAdded;
            Hide(element);
            element.SetValue(LeftProperty, double.MaxValue);
            element.SetValue(TopProperty, double.MaxValue);
        }

        /// <summary>
        /// Only View is registered with this callback; any other owner type throws.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyObject is not SlideInPanel slideInPanel)
                throw new Exception();

            if (dependencyPropertyChangedEventArgs.Property == ViewProperty)
                slideInPanel.UpdateView();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateView();
        }

        /// <summary>
        /// Index matching wins over tag matching, which wins over name matching. The first child
        /// found gets a zero-length slide from the top, which lands it at the offsets at once. A
        /// lookup that finds nothing keeps the current child and only logs.
        /// </summary>
        private void UpdateView()
        {
            FrameworkElement newElement;
            if (IndexBasedControlMatching)
                newElement = FindChildByIndex(View);
            else if (TagBasedControlMatching)
                newElement = FindChildByTag(View);
            else
                newElement = FindChildByName(View);

            // Re-selecting the shown child, for example when Loaded runs after View was already
            // applied, does nothing.
            if (Equals(newElement, _currentSlide)) return;

            if (newElement != null) {
                if (_currentSlide == null)
                    SlideIn(newElement, Direction.Top, 0);
                else
                    ShowContent(newElement);
            } else {
                DebugOrLog(Logger, "SlideInPanel show view: " + View + "- does not have a uielement attached", AbLogLevel.ERROR);
            }
        }

        /// <summary>
        /// Does nothing without a logger; VERBOSE and STATISTICS go to Info, and any level not
        /// listed is dropped.
        /// </summary>
        private void DebugOrLog(IAbLog logger, String message, AbLogLevel loglevel)
        {
            if (logger == null)
                return;

            switch (loglevel)
            {
                case AbLogLevel.DEBUG:
                    logger.Debug(message);
                    break;
                case AbLogLevel.INFO:
                    logger.Info(message);
                    break;
                case AbLogLevel.WARN:
                    logger.Warn(message);
                    break;
                case AbLogLevel.ERROR:
                    logger.Error(message);
                    break;
                case AbLogLevel.FATAL:
                    logger.Fatal(message);
                    break;
                case AbLogLevel.VERBOSE:
                case AbLogLevel.STATISTICS:
                    logger.Info(message);
                    break;
            }
        }

        /// <summary>
        /// Non-numeric, negative or out-of-range text, or a child that is not a FrameworkElement,
        /// gives null. Example: "2" with three children returns the third child.
        /// </summary>
        private FrameworkElement FindChildByIndex(string view)
        {
            FrameworkElement newElement = null;
            if (
                int.TryParse(view, out int viewId) &&
                viewId >= 0 &&
                viewId < Children.Count
                )
            {
                newElement = Children[viewId] as FrameworkElement;
            }

            return newElement;
        }

        /// <summary>
        /// Returns the first child whose Tag, turned into text, equals the name; null or blank
        /// names give null without searching.
        /// </summary>
        private FrameworkElement FindChildByTag(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return Children.Cast<FrameworkElement>().FirstOrDefault(child => child.Tag?.ToString() == name);
        }

        /// <summary>
        /// Same search as FindChildByTag, matched on the child's Name.
        /// </summary>
        private FrameworkElement FindChildByName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            return Children.Cast<FrameworkElement>().FirstOrDefault(child => child.Name == name);
        }

        private void UpdateMask(double width, double height)
        {
            // With no visible child, including an empty panel, the clip is left as it was.
            if (InternalChildren.Cast<FrameworkElement>().All(child => child.Visibility != Visibility.Visible))
                return;

            var newRect = new Rect(LeftOffset, TopOffset, Math.Max(0, width - LeftOffset - RightOffset),
                                   Math.Max(0, height - TopOffset - BottomOffset));
            if (Equals(newRect, _maskRect)) return;
            _maskRect = newRect;
            base.Clip = new RectangleGeometry(_maskRect);
        }

        /// <summary>
        /// Returns the first nonzero axis, checking Y first unless HasYDirectionPriority is off. A
        /// positive Y difference gives Top and a positive X difference gives Right; the result is
        /// null only when both axes are null or zero. Example: from 0,0 to 1,1 both differences are
        /// -1, giving Bottom with Y priority and Left without.
        /// </summary>
        private Direction? GetDirection(int? directionX, int? directionY)
        {
            if (HasYDirectionPriority) 
            {
                if (directionY is not null and not 0)
                    return directionY > 0 ? Direction.Top : Direction.Bottom;
                if (directionX is not null and not 0)
                    return directionX > 0 ? Direction.Right : Direction.Left;
            }
            else
            {
                if (directionX is not null and not 0)
                    return directionX > 0 ? Direction.Right : Direction.Left;
                if (directionY is not null and not 0)
                    return directionY > 0 ? Direction.Top : Direction.Bottom;
            }

            return null;
        }

        /// <summary>
        /// The animation has no From, so it starts wherever the child is and moves it fully past
        /// the clip: for Top the child leaves downward, for Bottom upward, for Left toward the
        /// left, for Right toward the right.
        /// </summary>
        private void SlideOut(UIElement element, Direction direction, int time)
        {
            DebugOrLog(Logger, "SlideInPanel: SlideOut - " + element, AbLogLevel.DEBUG);
            // TimeSpan's fifth argument is milliseconds, so a time of 400 gives a 0.4 second slide
            // and 0 an instant jump.
            DoubleAnimation animation =
                new DoubleAnimation { EasingFunction = EasingFunction, Duration = new Duration(new TimeSpan(0, 0, 0, 0, time))};
            // Hide skips the current slide, so if the view switches back to this child before the
            // slide ends, the handler leaves it visible.
            animation.Completed += (s, e) => Hide(element); 

            switch (direction) {
            case Direction.Top:
                animation.To = ActualHeight + BottomOffset;
                element.BeginAnimation(TopProperty, animation);
                break;
            case Direction.Left:
                animation.To = -ActualWidth - LeftOffset;
                element.BeginAnimation(LeftProperty, animation);
                break;
            case Direction.Bottom:
                animation.To = -ActualHeight - TopOffset;
                element.BeginAnimation(TopProperty, animation);
                break;
            case Direction.Right:
                animation.To = ActualWidth + RightOffset;
                element.BeginAnimation(LeftProperty, animation);
                break;
            default:
                throw new NotImplementedException("No GetStoryboard for " + direction);
            }

            
        }

        /// <summary>
        /// Clears held animations, shows the child and makes it current, then places it just
        /// outside the clipped area on the entry side, with the other axis set to its offset. It
        /// then animates the moving axis to the offset. Example for Top with height 600 and top
        /// offset 5: Top starts at -605 and ends at 5.
        /// </summary>
        private void SlideIn(UIElement element, Direction direction, int time)
        {
            // A held slide-out animation would mask the start position set below.
            element.BeginAnimation(TopProperty, null);
            element.BeginAnimation(LeftProperty, null);
            Show(element);
            DoubleAnimation animation =
                new DoubleAnimation { EasingFunction = EasingFunction, Duration = new Duration(new TimeSpan(0, 0, 0, 0, time))};
            switch (direction) {
            case Direction.Top:
                element.SetValue(TopProperty, -ActualHeight - TopOffset);
                element.SetValue(LeftProperty, LeftOffset);
                animation.To = TopOffset;
                element.BeginAnimation(TopProperty, animation);
                break;
            case Direction.Left:
                element.SetValue(TopProperty, TopOffset);
                element.SetValue(LeftProperty, ActualWidth + RightOffset);
                animation.To = LeftOffset;
                element.BeginAnimation(LeftProperty, animation);
                break;
            case Direction.Bottom:
                element.SetValue(TopProperty, ActualHeight + BottomOffset);
                element.SetValue(LeftProperty, LeftOffset);
                animation.To = TopOffset;
                element.BeginAnimation(TopProperty, animation);
                break;
            case Direction.Right:
                element.SetValue(TopProperty, TopOffset);
                element.SetValue(LeftProperty, -ActualWidth - LeftOffset);
                animation.To = LeftOffset;
                element.BeginAnimation(LeftProperty, animation);
                break;
            default:
                throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        /// <summary>
        /// Making the child visible also makes it the current slide, which is how ShowContent's
        /// next source changes.
        /// </summary>
        private void Show(UIElement element)
        {
            if (element == null) return;
            element.IsHitTestVisible = true;
            element.Visibility = Visibility.Visible;
            element.IsEnabled = true;
            _currentSlide = element;
        }

        /// <summary>
        /// The current slide is never hidden, which keeps a late SlideOut completion from hiding a
        /// child that was switched back to.
        /// </summary>
        private void Hide(UIElement element)
        {
            if (element == null || _currentSlide == element)
            {
                return;
            }

            element.IsHitTestVisible = false;
            element.Visibility = Visibility.Hidden;
            element.IsEnabled = false;
        }
    }
}
