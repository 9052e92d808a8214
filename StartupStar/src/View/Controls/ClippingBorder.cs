using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace StartupStar.View.Controls
{
    /// <summary>
    /// Set the border round by manipulating its child clip.
    /// It's needed because Rectangle is too limited in terms of form layout,
    /// and Border doesn't support clip.
    /// It support circular drawing by setting Circular property.
    /// </summary>
    public class ClippingBorder : Border
    {
        public static readonly DependencyProperty CircularProperty = DependencyProperty.Register(
            "Circular", typeof(bool), typeof(ClippingBorder), new PropertyMetadata(false));

        public bool Circular
        {
            get
            {
                return (bool)GetValue(CircularProperty);
            }
            set
            {
                SetValue(CircularProperty, value);
            }
        }

        /// <summary>
        /// The child's own local Clip, restored when it is replaced so that this border's clip does
        /// not stay on it.
        /// </summary>
        private object _oldClip = null;
        /// <summary>
        /// CornerRadius in force before circular mode, restored when Circular turns off.
        /// </summary>
        private CornerRadius? _oldCornerRadius = null;
        /// <summary>
        /// Guards against OnPropertyChanged treating internal radius writes as user changes.
        /// </summary>
        private bool _updatingCornerRadius = false;

        public override UIElement Child
        {
            get
            {
                return base.Child;
            }
            set
            {
                // Returning early stops _oldClip being overwritten by this border's own clip on
                // the same child.
                if (Child == value) { return; }

                // resume clip on old child
                Child?.SetValue(ClipProperty, _oldClip);

                // backup clip on new child
                _oldClip = value?.ReadLocalValue(ClipProperty);
                base.Child = value;
            }
        }

        public ClippingBorder()
            : base()
        {
            Loaded += OnLoaded;
            // A circular border follows its size.
            SizeChanged += (sender, e) => UpdateCircular();
        }

        #region Event

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCircular();
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Reapplied on every render so the clip follows the child's current RenderSize.
            ApplyChildClip();

            base.OnRender(dc);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == CornerRadiusProperty)
            {
                // While circular, an outside radius is remembered for later and the circular value
                // is put back.
                if (Circular && !_updatingCornerRadius)
                {
                    _oldCornerRadius = (CornerRadius)e.NewValue;

                    InternalSetCornerRadius((CornerRadius)e.OldValue);
                }
                else if (!AllEqual(
                    CornerRadius.TopLeft,
                    CornerRadius.TopRight,
                    CornerRadius.BottomRight,
                    CornerRadius.BottomLeft))
                {
                    // The clip has only one radius, so corners must match.
                    throw new NotSupportedException("Non-uniform CornerRadius is not supported at the moment.");
                }
            }
            else if (e.Property == CircularProperty)
            {
                UpdateCircular();
            }
        }

        #endregion

        private void InternalSetCornerRadius(CornerRadius cornerRadius)
        {
            _updatingCornerRadius = true;

            CornerRadius = cornerRadius;

            _updatingCornerRadius = false;
        }

        private void UpdateCircular()
        {
            if (!_updatingCornerRadius)
            {
                if (Circular)
                {
                    // Kept from the first switch to circular, so a later update (load, resize)
                    // does not take the circular value for the original one.
                    if (_oldCornerRadius == null)
                        _oldCornerRadius = CornerRadius;

                    // Half the shorter side makes a circle or stadium: a 40 by 60 border gets
                    // radius 20.
                    InternalSetCornerRadius(new CornerRadius(Math.Min(ActualHeight, ActualWidth) / 2));
                }
                else if (_oldCornerRadius != null)
                {
                    InternalSetCornerRadius(_oldCornerRadius.Value);
                    _oldCornerRadius = null;
                }
            }

            ApplyChildClip();
        }

        private readonly RectangleGeometry _clipRect = new RectangleGeometry();

        private void ApplyChildClip()
        {
            if (Child == null) { return; }


            // A margin would offset the child from the rounded edge and the clip would no longer
            // line up with it.
            if (CornerRadius.TopLeft != 0 &&
                Child is FrameworkElement element &&
                !element.Margin.Equals(new Thickness(0)))
            {
                throw new NotSupportedException("Child of ClippingBorder must have a zero Margin.");
            }

            // Half of pen is offseted by position of border so radius need to use the value of the left side thickness.
            // But Rect already takes the thickness into account so ignore it.
            _clipRect.RadiusX = _clipRect.RadiusY = Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left / 2);
            _clipRect.Rect = new Rect(Child.RenderSize);
            Child.Clip = _clipRect;
        }

        private static bool AllEqual<T>(T subject, params T[] values)
        {
            // With no values to compare, the answer is false.
            if (!values.Any()) { return false; }
            return Array.TrueForAll(values, value => subject.Equals(value));
        }
    }
}
