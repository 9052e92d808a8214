/*
 * Lays items out as a horizontally sliding strip of equal-width columns. Every element added to
 * the panel is moved into an inner canvas and placed one column width apart, and the strip scrolls
 * by animating that canvas's Left. Setting Position clamps it into the private FixPosition, which
 * drives ShowContent's animations. UpdateView recomputes widths, slots and the scroll offset
 * without animation on load, on resize, when Columns changes and for each added item. With
 * StartFull set on the panel, the first item spans all columns and shrinks as the strip scrolls,
 * staying at the visible left edge; two empty dummy canvases carry the special first and last
 * widths, which the animations change and layout reads back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PritaNix.Controls.Panels
{
    /// <inheritdoc />
    public class CoverFlowPanel : Canvas
    {
        /// <summary>
        /// StartFull and EndFull are registered as attached properties, but the panel only reads
        /// them from itself, never from its items.
        /// </summary>
        public static readonly DependencyProperty StartFullProperty = DependencyProperty.RegisterAttached("StartFull", typeof(bool), typeof(CoverFlowPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty EndFullProperty = DependencyProperty.RegisterAttached("EndFull", typeof(bool), typeof(CoverFlowPanel), new PropertyMetadata(false));
        /// <summary>
        /// Only Position has a change callback, and it feeds the clamped FixPosition, so Position
        /// can hold a value that FixPosition never takes.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(nameof(Position), typeof(int), typeof(CoverFlowPanel), new PropertyMetadata(0, PropertyChangedCallback));
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(nameof(Columns), typeof(int), typeof(CoverFlowPanel), new PropertyMetadata(0));
        public static readonly DependencyProperty SlideTimeProperty = DependencyProperty.Register(nameof(SlideTime), typeof(int), typeof(CoverFlowPanel), new PropertyMetadata(0));
        /// <summary>
        /// Column index shown at the left edge after clamping; all layout and animation math uses
        /// this, not Position.
        /// </summary>
        private int _fixPosition;
        /// <summary>
        /// Empty canvases whose Width holds the current width of the full-width first and last
        /// items, so that width can be animated and read back in MeasureOverride and
        /// ArrangeOverride.
        /// </summary>
        private readonly Canvas _startPositionDummy;
        private readonly Canvas _stopPositionDummy;
        /// <summary>
        /// Hosts every item; scrolling moves this canvas left by FixPosition column widths.
        /// </summary>
        private readonly Canvas _canvas;
        /// <summary>
        /// Last clip rectangle applied, kept so an unchanged rectangle does not rebuild Clip.
        /// </summary>
        private Rect _maskRect;
        private int _leftOffset;
        private int _rightOffset;
        private int _topOffset;
        private int _bottomOffset;

        public static void SetStartFull(DependencyObject element, bool value)
        {
            element.SetValue(StartFullProperty, value);
        }


        public static void SetEndFull(DependencyObject element, bool value)
        {
            element.SetValue(EndFullProperty, value);
        }


        public static bool GetEndFull(DependencyObject element)
        {
            return (bool)element.GetValue(EndFullProperty);
        }


        public static bool GetStartFull(DependencyObject element)
        {
            return (bool)element.GetValue(StartFullProperty);
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var panel = dependencyObject as CoverFlowPanel;
            // Position is registered on this type, so any other owner is treated as an error.
            if (panel == null) throw new Exception();
            if (dependencyPropertyChangedEventArgs.Property == PositionProperty)
                panel.FixPosition = (int)dependencyPropertyChangedEventArgs.NewValue;
        }

        private int FixPosition
        {
            get => _fixPosition;

            set
            {
                // Negative values are ignored outright rather than clamped to 0, and an unchanged
                // value skips the animation.
                if (value < 0) return;
                if (value == _fixPosition) return;
                // Highest reachable position is the count minus Columns, plus Columns - 1 for each
                // of StartFull and EndFull; with 5 items and Columns 2 that is 3, then 4 with one
                // flag and 5 with both.
                var last = _canvas.Children.Count - 1 - (Columns - 1);
                if (GetStartFull(this))
                    last += Columns - 1;
                if (GetEndFull(this))
                    last += Columns - 1;
                _fixPosition = Math.Max(0, Math.Min(last, value));
                // The value is stored first because ShowContent reads FixPosition.
                ShowContent();
            }
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public int Columns
        {
            get => (int)GetValue(ColumnsProperty);
            set
            {
                // Column width and slot positions depend on Columns, so the view is rebuilt here.
                SetValue(ColumnsProperty, value);
                UpdateView();
            }
        }

        public int SlideTime
        {
            get => (int)GetValue(SlideTimeProperty);
            set => SetValue(SlideTimeProperty, value);
        }

        public IEasingFunction EasingFunction { get; } = new SineEase();


        public CoverFlowPanel()
        {
            // Each field is assigned before its Children.Add, because the add runs
            // OnVisualChildrenChanged, which must recognize these canvases and not move them into
            // _canvas.
            _canvas = new Canvas();
            SetTop(_canvas, 0);
            SetLeft(_canvas, 0);
            Children.Add(_canvas);
            _startPositionDummy = new Canvas();
            SetTop(_startPositionDummy, 0);
            SetLeft(_startPositionDummy, 0);
            Children.Add(_startPositionDummy);
            _stopPositionDummy = new Canvas();
            SetTop(_stopPositionDummy, 0);
            SetLeft(_stopPositionDummy, 0);
            Children.Add(_stopPositionDummy);

            // Setting Columns already runs UpdateView; ActualWidth is still 0 here, so every width
            // and position it computes is 0.
            Columns = 2;
            SlideTime = 300;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            // With ActualWidth 0 and all offsets 0 the rectangle equals the default _maskRect, so
            // no clip is assigned until the size or an offset changes.
            UpdateMask();
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        /// <summary>
        /// Column width is ActualWidth / Columns, so a resize must recompute every placement.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            UpdateView();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateView();
        }

        private void UpdateView()
        {
            // Held slide animations would mask the positions and widths set here.
            _startPositionDummy.BeginAnimation(WidthProperty, null);
            _stopPositionDummy.BeginAnimation(WidthProperty, null);
            _canvas.BeginAnimation(LeftProperty, null);
            if (_canvas.Children.Count > 0)
                _canvas.Children[0].BeginAnimation(LeftProperty, null);
            // Dummy widths are set first because the first and last items copy them next.
            _startPositionDummy.SetValue(WidthProperty, GetFirstMaxWidth());
            _stopPositionDummy.SetValue(WidthProperty, GetLastMaxWidth());
            if (_canvas.Children.Count > 0)
            {
                _canvas.Children[0].SetValue(WidthProperty, _startPositionDummy.Width);
                _canvas.Children[_canvas.Children.Count - 1].SetValue(WidthProperty, _stopPositionDummy.Width);
            }
            UpdateMask();
            // With StartFull, InternalIndex skips Columns - 1 slots after the first item, so with
            // Columns 3 the items land in slots 0, 3, 4 and onward.
            for (var index = 0; index < _canvas.Children.Count; index++)
            { SetPositionForChild(InternalIndex(index), _canvas.Children[index]); }

            // The same offset ShowContent animates to, applied at once; width 600, Columns 3 and
            // FixPosition 2 give Left -400.
            var dblNewLeft = Math.Max(0, ActualWidth / Columns * FixPosition);
            _canvas.SetValue(LeftProperty, -dblNewLeft);
            if (IsInStartFullPosition())
                _canvas.Children[0].SetValue(LeftProperty, GetFirstOffSet());
        }

        private void SetPositionForChild(int index, UIElement child)
        {
            // Slot index times column width; Top is always 0 because items take the full panel
            // height.
            child.SetValue(LeftProperty, index * (ActualWidth / Columns));
            child.SetValue(TopProperty, 0.0);
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            var maxWidth = 0.0;
            var maxHeight = 0.0;

            for (var index = 0; index < _canvas.Children.Count; index++)
            {
                var child = _canvas.Children[index];
                // Full-width items are measured at their dummy widths and left out of the desired
                // size, which covers only the regular column items; Math.Max keeps negative widths
                // out of Measure.
                if (index == 0 && GetStartFull(this))
                    child.Measure(new Size(Math.Max(_startPositionDummy.Width, 0), availableSize.Height));
                else if (index == _canvas.Children.Count - 1 && GetEndFull(this))
                    child.Measure(new Size(Math.Max(_stopPositionDummy.Width, 0), availableSize.Height));
                else
                {
                    child.Measure(new Size(Math.Max(availableSize.Width / Columns, 0), availableSize.Height));
                    maxWidth = Math.Max(maxWidth, child.DesiredSize.Width);
                    maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
                }
            }
            return new
                Size(maxWidth, maxHeight);
        }

        /// <inheritdoc />
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base call arranges the inner canvases at their Left and Top; item widths then
            // follow the same rules as measuring, and every item gets the full height.
            base.ArrangeOverride(finalSize);
            for (var index = 0; index < _canvas.Children.Count; index++)
            {
                var child = (FrameworkElement)_canvas.Children[index];
                if (index == 0 && GetStartFull(this))
                    child.Width = _startPositionDummy.Width;
                else if (index == _canvas.Children.Count - 1 && GetEndFull(this))
                    child.Width = _stopPositionDummy.Width;
                else
                    child.Width = finalSize.Width / Columns;
                child.Height = finalSize.Height;
            }
            return finalSize;
        }

        private void UpdateMask()
        {
            // The clip extends past each edge by its offset: width 600 with LeftOffset 10 and
            // RightOffset 20 gives X -10 and width 630.
            var maskRect = new Rect(-LeftOffset, -TopOffset, Math.Max(0, ActualWidth + LeftOffset + RightOffset), Math.Max(0, ActualHeight + TopOffset + BottomOffset));
            if (Equals(maskRect, _maskRect)) return;
            _maskRect = maskRect;
            Clip = new RectangleGeometry(maskRect);
        }

        /// <inheritdoc />
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // A removal reports visualAdded as null, so the Children.Remove below re-enters this
            // method and returns here.
            if (!(visualAdded is UIElement element)) return;
            if (_canvas == element) return;
            if (_startPositionDummy == element) return;
            if (_stopPositionDummy == element) return;
            // Any other element added to the panel is moved into _canvas so it slides with the
            // strip.
            Children.Remove(element);
            _canvas.Children.Add(element);
            UpdateView();
        }

        private void ShowContent()
        {
            // Duration is SlideTime in milliseconds, and the same animation object is started on
            // each target with its To changed in between.
            var show = new DoubleAnimation { EasingFunction = EasingFunction, Duration = new Duration(new TimeSpan(0, 0, 0, 0, SlideTime)) };
            if (IsInStartFullPosition())
            {
                // Moves the first item right by the scrolled distance while its dummy width
                // shrinks, keeping it at the visible left edge.
                show.To = GetFirstOffSet();
                _canvas.Children[0].BeginAnimation(LeftProperty, show);
                show.To = GetFirstMaxWidth();
                _startPositionDummy.BeginAnimation(WidthProperty, show);
            }
            else if (IsInEndPosition())
            {
                // Only the dummy width is animated; ArrangeOverride gives it to the last item when
                // EndFull is set.
                show.To = GetLastMaxWidth();
                _stopPositionDummy.BeginAnimation(WidthProperty, show);
            }

            var dblNewLeft = Math.Max(0, ActualWidth / Columns * FixPosition);
            show.To = -dblNewLeft;
            _canvas.BeginAnimation(LeftProperty, show);
        }

        private double GetFirstOffSet()
        {
            // Works out to column width times FixPosition, the distance _canvas is scrolled; width
            // 600, Columns 3 and FixPosition 1 give 600 - 200 * 2 = 200.
            return ActualWidth - (ActualWidth / Columns) * (Columns - FixPosition);
        }

        private bool IsInEndPosition()
        {
            // True once FixPosition reaches the last item's index.
            return GetEndFull(this) && !(FixPosition < _canvas.Children.Count - 1);
        }

        private bool IsInStartFullPosition()
        {
            // From position Columns onward the first item's width would reach 0. Without items
            // there is no first item to widen.
            return GetStartFull(this) && FixPosition < Columns && _canvas.Children.Count > 0;
        }


        private double GetFirstMaxWidth()
        {
            // Columns still covered by the first item: width 600, Columns 3 and FixPosition 1 give
            // 2 columns, or 400.
            var itemCounts = Columns - FixPosition;
            var dblWidth = (ActualWidth / Columns) * itemCounts;
            return Math.Max(0, dblWidth);
        }

        private double GetLastMaxWidth()
        {
            var lastindex = _canvas.Children.Count - 1;
            // Counts from the last item's index: with 5 items, FixPosition 4 gives 1 column, and
            // anything below 4 gives 0 or less, clamped to 0.
            var itemCounts = FixPosition - lastindex + 1;
            var dblWidth = (ActualWidth / Columns) * itemCounts;
            return Math.Max(0, dblWidth);
        }


        private int InternalIndex(int index)
        {
            // The first item keeps slot 0; later items shift by Columns - 1 only under StartFull.
            if (GetStartFull(this) && index == 0)
                return index;
            var first = 0;
            if (GetStartFull(this))
                first += Columns - 1;
            return first + index;
        }

        /// <summary>
        /// Each offset setter reapplies the clip at once.
        /// </summary>
        public int LeftOffset
        {
            get => _leftOffset;
            set
            {
                _leftOffset = value;
                UpdateMask();
            }
        }

        public int RightOffset
        {
            get => _rightOffset;
            set
            {
                _rightOffset = value;
                UpdateMask();
            }
        }

        public int TopOffset
        {
            get => _topOffset;
            set
            {
                _topOffset = value;
                UpdateMask();
            }
        }

        public int BottomOffset
        {
            get => _bottomOffset;
            set
            {
                _bottomOffset = value;
                UpdateMask();
            }
        }
    }
}
