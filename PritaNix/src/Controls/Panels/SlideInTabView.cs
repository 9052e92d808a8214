/*
 * Stacks named child views on one canvas and swaps between them with sliding TranslateTransform
 * animations, clipped to an inset rectangle. Setting View looks the name up with FindName. It then
 * either slides the found element in, sliding out the view shown before, or, unless
 * IgnoreUnknownViews is set, slides the current view out. _currentSlide records the view last
 * shown: Show sets it and SlideOut clears it when that view leaves. Every child added gets a
 * TranslateTransform and is collapsed once the panel holds more than one child. Layout stretches
 * each child over the whole panel, so only the transform offsets keep the views apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PritaNix.Controls.Panels
{
    public class SlideInTabView : Canvas
    {
        /// <summary>
        /// Names the edge a view enters from in SlideIn, while SlideOut reads the names the other
        /// way round. As a result, SlideOut(OppositeDirection(d)) ends at the same off-screen spot
        /// that SlideIn(d) starts from. For Right with width 400 and Offset 10, the new view starts
        /// at X = 410 and the old one leaves to X = 410.
        /// </summary>
        public enum Direction
        {
            Top,
            Left,
            Bottom,
            Right
        }

        /// <summary>
        /// When true, a View name that FindName cannot resolve leaves the current view where it is
        /// instead of sliding it out.
        /// </summary>
        public static readonly DependencyProperty IgnoreUnknownViewsProperty =
            DependencyProperty.Register(
                "IgnoreUnknownViews",
                typeof(bool),
                typeof(SlideInTabView),
                new PropertyMetadata(false));

        public bool IgnoreUnknownViews
        {
            get => (bool)GetValue(IgnoreUnknownViewsProperty);
            set => SetValue(IgnoreUnknownViewsProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes. Assigning the same name again does
        /// nothing, so a view hidden through HideContent is not brought back that way.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(
            "View", typeof(string), typeof(SlideInTabView),
            new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Insets of the clip rectangle from each panel edge; each setter rebuilds the clip at
        /// once.
        /// </summary>
        private double _leftOffset;
        private double _rightOffset;
        private double _topOffset;
        private double _bottomOffset;

        /// <summary>
        /// Element most recently passed to Show, or null once it has slid out or before anything
        /// was shown; UpdateView uses null to choose the first-show path.
        /// </summary>
        private UIElement _currentSlide;

        /// <summary>
        /// Last clip rectangle applied, kept so UpdateMask only builds a new RectangleGeometry when
        /// the rectangle actually changes.
        /// </summary>
        private Rect _maskRect;

        /// <summary>
        /// Extra distance past the panel edge, added to the start point of every slide-in and the
        /// end point of every slide-out.
        /// </summary>
        private double _offset;
        private Direction _slideDirection;

        private static void PropertyChangedCallback(
            DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The callback is registered only on ViewProperty of this type, so the cast holds for
            // every call it receives.
            if (!(dependencyObject is SlideInTabView tabView)) throw new Exception();

            if (Equals(dependencyPropertyChangedEventArgs.Property, ViewProperty)) tabView.UpdateView();
        }

        /// <summary>
        /// Maps each direction to the one across from it; HideContent uses it so the outgoing view
        /// ends on the side the incoming one comes from.
        /// </summary>
        private static Direction OppositeDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Top:
                    return Direction.Bottom;
                case Direction.Left:
                    return Direction.Right;
                case Direction.Bottom:
                    return Direction.Top;
                case Direction.Right:
                    return Direction.Left;
                default:
                    // Only reached for values outside the four named directions.
                    return Direction.Right;
            }
        }

        /// <summary>
        /// Layers handed to SetZIndex after GetPosition turns them into numbers.
        /// </summary>
        private enum Position
        {
            Mask,
            Foreground,
            Background,
            Inactive
        }

        /// <summary>
        /// The returned value is used as the Z-index, so a higher value is drawn on top. An outgoing
        /// view goes to Background and the incoming one to Foreground, so it slides in over it.
        /// </summary>
        private static int GetPosition(Position position)
        {
            switch (position)
            {
                case Position.Mask:
                    return 3;
                case Position.Foreground:
                    return 4;
                case Position.Background:
                    return 2;
                case Position.Inactive:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// One SineEase object created per panel and used by every slide animation; the property
        /// has no setter, so it cannot be swapped for another function.
        /// </summary>
        public IEasingFunction EasingFunction { get; } = new SineEase();

        public SlideInTabView()
        {
            // Views enter from the right unless this is changed; the value is read when each slide
            // starts, so a change affects only later slides.
            SlideDirection = Direction.Right;
        }

        private void UpdateView()
        {
            // FindName resolves the string in the panel's name scope; a name that refers to an
            // object that is not a UIElement fails on this cast.
            var element = (UIElement)FindName(View);

            if (element != null)
            {
                // First show: there is nothing to slide out, so the view is marked current and
                // animated in on its own.
                if (_currentSlide == null)
                {
                    Show(element);
                    SlideIn(element, SlideDirection, 300);
                }
                else
                    ShowContent(element);
            }
            else
            {
                // An unknown name slides the current view out and leaves nothing current;
                // HideContent returns at once when there is no current view.
                if (!IgnoreUnknownViews)
                    HideContent(_currentSlide);
            }
        }

        /// <summary>
        /// The outgoing and incoming animations run at the same time. The outgoing view uses
        /// HideContent's default 300 ms, while time and delay apply only to the incoming one.
        /// </summary>
        public void ShowContent(UIElement element, int time = 300, int delay = 0)
        {
            // Selecting the view already shown does nothing, so it is not slid out and back in.
            if (_currentSlide == element) return;

            if (_currentSlide != null) HideContent(_currentSlide);

            SlideIn(element, SlideDirection, time, delay);
        }

        public void HideContent(UIElement element, int time = 300)
        {
            if (element == null)
                return;
            SlideOut(element, OppositeDirection(SlideDirection), time);
        }

        private void SlideOut(UIElement element, Direction direction, int time)
        {
            // Clearing the current view means a later View change takes the first-show path unless
            // another view has been shown in the meantime.
            if (_currentSlide == element)
                _currentSlide = null;


            // Background sits below Foreground, so the incoming view is drawn over this one while
            // both move.
            SetZIndex(element, GetPosition(Position.Background));

            var storyBoard = new DoubleAnimation
            {
                EasingFunction = EasingFunction,
                Duration = new Duration(new TimeSpan(0, 0, 0, 0, time))
            };

            // The view is collapsed only after the slide finishes, so it stays drawn while moving
            // out.
            storyBoard.Completed += (s, e) => Hide(element);

            // RenderTransform must already be a TranslateTransform, which OnVisualChildrenChanged
            // and SlideIn both assign. With no From value, the animation starts from the
            // transform's current value, so a view stopped mid-slide continues from there.
            switch (direction)
            {
                case Direction.Top:
                    storyBoard.To = ActualHeight + Offset;
                    element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, storyBoard);
                    break;

                case Direction.Right:
                    storyBoard.To = -ActualWidth - Offset;
                    element.RenderTransform.BeginAnimation(TranslateTransform.XProperty, storyBoard);
                    break;

                case Direction.Bottom:
                    storyBoard.To = -ActualHeight - Offset;
                    element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, storyBoard);
                    break;

                case Direction.Left:
                    storyBoard.To = ActualWidth + Offset;
                    element.RenderTransform.BeginAnimation(TranslateTransform.XProperty, storyBoard);
                    break;

                default: throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        private void SlideIn(UIElement element, Direction direction, int time, int delay = 0)
        {
            // Removing any running X and Y animations from the old transform stops a slide-out
            // still in progress from driving this element.
            element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, null);
            element.RenderTransform.BeginAnimation(TranslateTransform.XProperty, null);

            Show(element);
            // Foreground is the highest layer, so the view being brought in is drawn over the one
            // leaving.
            SetZIndex(element, GetPosition(Position.Foreground));

            // BeginTime postpones the start. Until then the view rests at its off-screen start
            // position, outside the panel area that the clip shows.
            var storyBoard = new DoubleAnimation
            {
                EasingFunction = EasingFunction,
                Duration = new Duration(new TimeSpan(0, 0, 0, 0, time)),
                BeginTime = TimeSpan.FromMilliseconds(delay)
            };

            switch (direction)
            {
                case Direction.Top:
                    // A fresh transform places the view one panel height plus Offset above the
                    // top. For height 300 and Offset 0, it starts at Y = -300 and eases to 0.
                    element.RenderTransform = new TranslateTransform(0, -ActualHeight - Offset);
                    storyBoard.To = 0;
                    element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, storyBoard);
                    break;

                case Direction.Right:
                    element.RenderTransform = new TranslateTransform(ActualWidth + Offset, 0);
                    storyBoard.To = 0;
                    element.RenderTransform.BeginAnimation(TranslateTransform.XProperty, storyBoard);
                    break;

                case Direction.Bottom:
                    element.RenderTransform = new TranslateTransform(0, ActualHeight + Offset);
                    storyBoard.To = 0;
                    element.RenderTransform.BeginAnimation(TranslateTransform.YProperty, storyBoard);
                    break;

                case Direction.Left:
                    element.RenderTransform = new TranslateTransform(-ActualWidth - Offset, 0);
                    storyBoard.To = 0;
                    element.RenderTransform.BeginAnimation(TranslateTransform.XProperty, storyBoard);
                    break;

                default: throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        /// <summary>
        /// Each child is measured with the available width floored at zero and the full height. The
        /// panel then asks for the largest child width and the largest height rather than their
        /// sums, because every child is arranged over the same area.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var resultWidth = 0.0;
            var resultHeight = 0.0;

            for (var i = 0; i < InternalChildren.Count; ++i)
            {
                InternalChildren[i].Measure(new Size(Math.Max(availableSize.Width, 0.0), availableSize.Height));

                resultWidth = Math.Max(resultWidth, InternalChildren[i].DesiredSize.Width);
                resultHeight = Math.Max(resultHeight, InternalChildren[i].DesiredSize.Height);
            }

            return new Size(resultWidth, resultHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The Canvas arrange runs first, then every child is arranged again at the origin over
            // the full final size. This later Arrange decides where the child is placed.
            base.ArrangeOverride(finalSize);

            for (var i = 0; i < InternalChildren.Count; ++i)
            {
                InternalChildren[i].Arrange(new Rect(0, 0,
                    finalSize.Width, finalSize.Height));
            }

            // The clip follows the final size and is recomputed on every arrange, with UpdateMask
            // skipping rectangles that have not changed.
            UpdateMask(finalSize.Width, finalSize.Height);

            return finalSize;
        }

        /// <summary>
        /// Each newly added UIElement is pushed down to Y = double.MaxValue and passed to Hide,
        /// keeping it out of sight until SlideIn gives it a new transform. Removals alone return
        /// without doing anything.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            if (!(visualAdded is UIElement)) return;

            var element = visualAdded as UIElement;
            element.RenderTransform = new TranslateTransform(0, double.MaxValue);
            Hide(element);
        }

        private void Show(UIElement element)
        {
            if (element == null)
                return;
            element.IsHitTestVisible = true;
            element.Visibility = Visibility.Visible;

            // Because Show marks the element current, SlideIn always makes the incoming view
            // current.
            _currentSlide = element;
        }

        private void Hide(UIElement element)
        {
            if (element == null)
                return;
            // With zero or one child nothing is collapsed, so a lone view stays visible after
            // sliding out, though its transform still keeps it off screen.
            if (InternalChildren.Count <= 1)
                return;

            element.IsHitTestVisible = false;
            element.Visibility = Visibility.Collapsed;
        }

        private void UpdateMask(double width, double height)
        {
            // Insets the panel area by the four offsets. For width 400, LeftOffset 10 and
            // RightOffset 20, the clip is X 10 and width 370; a width or height that would go
            // negative becomes 0.
            var newRect = new Rect(
                LeftOffset,
                TopOffset,
                Math.Max(0, width - LeftOffset - RightOffset),
                Math.Max(0, height - TopOffset - BottomOffset));

            if (Equals(newRect, _maskRect))
                return;

            _maskRect = newRect;

            Clip = new RectangleGeometry(_maskRect);
        }

        /// <summary>
        /// Read only when a slide starts; changing it does not redirect animations already running.
        /// </summary>
        public Direction SlideDirection
        {
            get => _slideDirection;
            set => _slideDirection = value;
        }

        /// <summary>
        /// Read when each slide starts. Unlike the four inset properties, it does not touch the
        /// clip.
        /// </summary>
        public double Offset
        {
            get => _offset;
            set => _offset = value;
        }

        public string View
        {
            get => (string)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }

        public double LeftOffset
        {
            get => _leftOffset;
            set
            {
                _leftOffset = value;
                // ActualWidth and ActualHeight are 0 before the first layout, so a clip built here
                // then is replaced on the next arrange.
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double RightOffset
        {
            get => _rightOffset;
            set
            {
                _rightOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double TopOffset
        {
            get => _topOffset;
            set
            {
                _topOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double BottomOffset
        {
            get => _bottomOffset;
            set
            {
                _bottomOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }


    }
}
