/*
 * Shows one child of MMenuContent at a time by animating widths. The child at SelectedViewIndex
 * grows to this control's full width, and every other child shrinks to zero. Changing the index
 * runs a half-second animation. A resize reruns the same layout with zero duration, so the
 * selected child matches the new width at once. Each child is made visible before animating and
 * collapsed afterward if it ended at zero width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using StartupStar.ViewModel.ViewModels;

namespace StartupStar.View.Views
{
    /// <summary>
    /// Interaction logic for AppView.xaml
    /// </summary>
    public partial class  AppView : UserControl
    {
        /// <summary>
        /// Registered with a default of 0, so the first child starts selected; the callback runs
        /// only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SelectedViewIndexProperty =
           DependencyProperty.Register("SelectedViewIndex", typeof(int), typeof(AppView), new PropertyMetadata(0, OnSelectedViewIndexChanged));

        public int SelectedViewIndex
        {
            get => (int)this.GetValue(SelectedViewIndexProperty);
            set => this.SetValue(SelectedViewIndexProperty, value);
        }

        public AppView()
        {
            this.InitializeComponent();

            this.SizeChanged += OnMenuSizeChanged;
        }

        /// <summary>
        /// Zero duration snaps widths to the new size; for example, with three children, index 1
        /// and an 800-wide control, the targets are 0, 800 and 0.
        /// </summary>
        protected void OnMenuSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var index = 0;
            foreach (FrameworkElement element in this.MMenuContent.Children.Cast<FrameworkElement>())
            {
                var animation = new DoubleAnimation()
                {
                    From = element.ActualWidth,
                    To = this.SelectedViewIndex == index ? this.ActualWidth : 0,
                    Duration = TimeSpan.FromSeconds(0)
                };

                ShowNowAndHideWhenCompleted(element, animation);

                // Animate Width
                element.BeginAnimation(WidthProperty, null);
                // The preceding null call removes any animation already on Width before this one
                // starts from the width captured in From.
                element.BeginAnimation(WidthProperty, animation);

                index++;
            }
        }

        // Animate our choosen view width
        private static void OnSelectedViewIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gui = d as AppView;
            gui.ShowView();
        }
        private void ShowView()
        {
            var index = 0;
            foreach (FrameworkElement element in MMenuContent.Children.Cast<FrameworkElement>())
            {
                var animation = new DoubleAnimation()
                {
                    From = element.ActualWidth,
                    To = this.SelectedViewIndex == index ? ActualWidth : 0,     // Animate Width
                    Duration = TimeSpan.FromSeconds(0.5)
                };

                //Hide or make visible our element when needed
                ShowNowAndHideWhenCompleted(element, animation);


                // Animate Width
                element.BeginAnimation(WidthProperty, null);
                element.BeginAnimation(WidthProperty, animation);

                index++;
            }
        }

        // Show our element immediately but hide it when animation is completed
        public static void ShowNowAndHideWhenCompleted(FrameworkElement element, DoubleAnimation animation)
        {
            // Completed reads the final ActualWidth, so only children that ended at zero are
            // collapsed; the selected one stays visible.
            animation.Completed += (s, e) =>
            {
                // Hide it if width is zero
                if (element.ActualWidth == 0)
                    element.Visibility = Visibility.Collapsed;
            };

            // Otherwise Show it
            element.Visibility = Visibility.Visible;
        }
    }
}
