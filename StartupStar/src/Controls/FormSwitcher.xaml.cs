/*
 * Slides pages in and out of one grid, and the page on show is always its last child. ShowForm
 * adds the page and picks a direction. Next brings the new page in from the right edge and pushes
 * the previous top child off to the left, and Back does the mirror image. Both paths share m_grid:
 * the previous page is disabled during its half-second slide and is removed only when that slide
 * completes, so for a short time several pages can sit in the grid. Each call gives the pages new
 * TranslateTransforms, which replace any RenderTransform they had before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for FormSwitcher.xaml
    /// </summary>
    public partial class FormSwitcher : UserControl
    {
        /// <summary>
        /// Next slides pages right to left and Back slides them left to right.
        /// </summary>
        public enum MoveingTypes { Next, Back }

        public FormSwitcher()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the form.
        /// </summary>
        /// <param name="form">The form.</param>
        public void ShowForm(UIElement form)
        {
            // Without a direction, the page slides in as forward navigation.
            this.ShowForm(form, MoveingTypes.Next);
        }

        /// <summary>
        /// Shows the form.
        /// </summary>
        /// <param name="form">The form.</param>
        public void ShowForm(UIElement form, MoveingTypes moveType)
        {
            // Any value other than Next takes the Back path.
            if (moveType == MoveingTypes.Next)
            {
                this.showFormFromNext(form);
            }
            else
            {
                this.showFormFromBack(form);
            }
        }

        /// <summary>
        /// Shows the form from next.
        /// </summary>
        /// <param name="form">The form.</param>
        private void showFormFromNext(UIElement form)
        {
            // The form shown already is ignored and no animation starts. A page still sliding out
            // from an earlier call is taken out, so that it is shown again.
            if (m_grid.Children.IndexOf(form) >= 0 && m_grid.Children.IndexOf(form) != m_grid.Children.Count - 1)
                m_grid.Children.Remove(form);
            // A form already on top is still in the grid at this point, so it is skipped and
            // nothing moves.
            if (!m_grid.Children.Contains(form))
            {
                // Add puts the form last, which draws it above the other children.
                m_grid.Children.Add(form);
                //Anzeigen des neuen Fenster
                if (m_grid.Children.Count > 1)
                {
                    //Alte rausnehmen
                    UIElement old = m_grid.Children[m_grid.Children.Count - 2];
                    // The outgoing page is disabled so it takes no input while it slides.
                    old.IsEnabled = false;
                    // Example: at a width of 800 the old page moves from x=0 to x=-800 and the new
                    // page from 800 to 0. Before the first layout the width is 0, so neither page
                    // visibly moves.
                    DoubleAnimation moveoutAnimation = new DoubleAnimation(
                        0,
                        0 - this.RenderSize.Width,
                        new Duration(TimeSpan.FromSeconds(0.5)));
                    // The old page leaves the grid only when its slide completes, not when the new
                    // page is added, and stays when it was shown again meanwhile.
                    moveoutAnimation.Completed += delegate { if (m_grid.Children.IndexOf(old) != m_grid.Children.Count - 1) m_grid.Children.Remove(old); old.IsEnabled = true; };
                    // Ease-out makes the slide fast at first and slow as it settles.
                    QuinticEase quinticEase = new QuinticEase();
                    quinticEase.EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut;
                    moveoutAnimation.EasingFunction = quinticEase;
                    // A new transform starts the page from its own origin, whatever position an
                    // earlier, unfinished animation left it in.
                    TranslateTransform at = new TranslateTransform();
                    old.RenderTransform = at;
                    old.RenderTransformOrigin = new Point(0, 0);
                    at.BeginAnimation(TranslateTransform.XProperty, moveoutAnimation);
                }

                // The new page starts one control width to the right, just off the visible area,
                // and ends at 0.
                DoubleAnimation moveinAnimation = new DoubleAnimation(
                         this.RenderSize.Width,
                         0,
                         new Duration(TimeSpan.FromSeconds(0.5)));
                QuinticEase quinticEase2 = new QuinticEase();
                quinticEase2.EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut;
                moveinAnimation.EasingFunction = quinticEase2;
                TranslateTransform tt = new TranslateTransform();
                form.RenderTransform = tt;
                form.RenderTransformOrigin = new Point(0, 0);
                tt.BeginAnimation(TranslateTransform.XProperty, moveinAnimation);
            }
        }

        /// <summary>
        /// Shows the form from back.
        /// </summary>
        /// <param name="form">The form.</param>
        private void showFormFromBack(UIElement form)
        {
            // The same duplicate rule applies as on the Next path: a page still leaving is taken
            // out and shown again, and the page on top is left alone.
            if (m_grid.Children.IndexOf(form) >= 0 && m_grid.Children.IndexOf(form) != m_grid.Children.Count - 1)
                m_grid.Children.Remove(form);
            if (!m_grid.Children.Contains(form))
            {
                m_grid.Children.Add(form);
                //Anzeigen des neuen Fenster
                if (m_grid.Children.Count > 1)
                {
                    //Alte rausnehmen
                    UIElement old = m_grid.Children[m_grid.Children.Count - 2];
                    old.IsEnabled = false;
                    // The old page slides to the right, from 0 to the control width.
                    DoubleAnimation moveoutAnimation = new DoubleAnimation(
                        0,
                        this.RenderSize.Width,
                        new Duration(TimeSpan.FromSeconds(0.5)));
                    // The old page is removed only if it is not on top by then, and it is enabled
                    // again in either case.
                    moveoutAnimation.Completed += delegate { if (m_grid.Children.IndexOf(old) != m_grid.Children.Count - 1) m_grid.Children.Remove(old); old.IsEnabled = true; };
                    QuinticEase quinticEase = new QuinticEase();
                    quinticEase.EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut;
                    moveoutAnimation.EasingFunction = quinticEase;
                    TranslateTransform at = new TranslateTransform();
                    old.RenderTransform = at;
                    old.RenderTransformOrigin = new Point(0, 0);
                    at.BeginAnimation(TranslateTransform.XProperty, moveoutAnimation);
                }

                // The incoming page starts one width to the left and slides right to 0.
                DoubleAnimation moveinAnimation = new DoubleAnimation(
                         0 - this.RenderSize.Width,
                         0,
                         new Duration(TimeSpan.FromSeconds(0.5)));
                QuinticEase quinticEase2 = new QuinticEase();
                quinticEase2.EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut;
                moveinAnimation.EasingFunction = quinticEase2;
                TranslateTransform tt = new TranslateTransform();
                form.RenderTransform = tt;
                form.RenderTransformOrigin = new Point(0, 0);
                tt.BeginAnimation(TranslateTransform.XProperty, moveinAnimation);
            }
        }    
    }
}
