/*
 * Slide-out side menu. A narrow bar stays visible, and pointing at it slides the menu panel out
 * beside it. Leaving both the bar and the panel slides the panel back after a short delay, unless
 * a click on the bar has pinned it open. The enter and leave handlers share a counter of how many
 * of the two areas hold the pointer, and storyboards from resources do the sliding. The width
 * setters keep the panel margins and the slide key frames in step with the bar and panel widths.
 */
namespace GuiUtils.SideMenu
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// Interaction logic for DockMenu.xaml
    /// </summary>
    public partial class DockMenu : UserControl
    {
        /// <summary>
        /// Number of the two areas (bar and panel) the pointer is inside. Moving from one to the
        /// other drops it to zero only briefly, which the delayed check in
        /// worker_RunWorkerCompleted tolerates.
        /// </summary>
        int pointerInsideCount = 0;
        /// <summary>
        /// True while the menu is slid out or pinned; it stops the enter and leave slides from
        /// replaying.
        /// </summary>
        bool menuOpened = false;
        bool forceOpened;

        public DockMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Entering the bar starts the slide-out only when the menu is closed. Entering the panel
        /// (Menu_MouseEnter) only counts, so the panel cannot open the menu by itself.
        /// </summary>
        private void MenuBar_MouseEnter(object sender, MouseEventArgs e)
        {
            pointerInsideCount++;

            if (!menuOpened)
            {
                Storyboard s = (Storyboard)FindResource("MenuBarEnter");
                s.Begin(this);
            }

            menuOpened = true;
        }

        private void MenuBar_MouseLeave(object sender, MouseEventArgs e)
        {
            pointerInsideCount--;

            // The close decision is deferred: the worker sleeps 100 ms off the UI thread, and its
            // completion runs the check. A pointer that leaves the bar and enters the panel within
            // that time has raised the count back above zero, so the menu stays out.
            BackgroundWorker w = new BackgroundWorker();

            w.DoWork += new DoWorkEventHandler(worker_DoWork); ;
            w.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            w.RunWorkerAsync();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closes only when no area holds the pointer, the menu is out and it is not pinned.
            // Clearing menuOpened lets a later enter on the bar slide it out again.
            if (pointerInsideCount <= 0)
                if (menuOpened && !forceOpened)
                {
                    Storyboard s = (Storyboard)FindResource("MenuLeave");
                    s.Begin(this);
                    menuOpened = false;
                }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);
        }

        private void Menu_MouseEnter(object sender, MouseEventArgs e)
        {
            pointerInsideCount++;
        }

        private void Menu_MouseLeave(object sender, MouseEventArgs e)
        {
            pointerInsideCount--;

            BackgroundWorker w = new BackgroundWorker();

            w.DoWork += new DoWorkEventHandler(worker_DoWork); ;
            w.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            w.RunWorkerAsync();
        }

        [Browsable(true), Category("Menu") ]
        public bool ForceOpen
        {
            get
            {
                return forceOpened;
            }
            set
            {
                forceOpened = value;

                // Pinning puts the panel right of the bar and pushes the content past both; with
                // bar 40 and panel 200, the panel margin is 40 and the content margin 240.
                if (forceOpened)
                {
                    Menu.Margin = new Thickness(MenuBar.Width, 0, 0, 0);
                    ContentGrid.Margin = new Thickness(MenuBar.Width + Menu.Width, 0, 0, 0);
                    menuOpened = true;

                    Storyboard s = (Storyboard)FindResource("MenuFixed");
                    s.Begin(this);
                }
                else
                {
                    // menuOpened stays true, so after unpinning the menu slides back on the next
                    // leave once the count reaches zero.
                    ContentGrid.Margin = new Thickness(MenuBar.Width, 0, 0, 0);

                    Storyboard s = (Storyboard)FindResource("MenuUnFixed");
                    s.Begin(this);
                }
            }
        }

        [Category("Menu"), Browsable(true)]
        public UIElement MenuContent
        {
            // The setter replaces every child of the panel with the one value, so the getter
            // returns the element last set.
            get { return Menu.Children[0]; }
            set 
            {
                Menu.Children.Clear();
                Menu.Children.Add(value); 
            }
        }

        [Browsable(true), Category("Menu")]
        public UIElement GridContent
        {
            get { return ContentGrid.Children[0]; }
            set
            {
                ContentGrid.Children.Clear();
                ContentGrid.Children.Add(value); 
            }
        }

        /// <summary>
        /// A click on the bar toggles pinning.
        /// </summary>
        private void MenuBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ForceOpen)
                ForceOpen = false;
            else
                ForceOpen = true;
        }

        [Category("Menu"), Browsable(true)]
        public double MenuBarWidth
        {
            get { return MenuBar.Width; }
            set
            {
                MenuBar.Width = value;
                // A left margin of bar width minus panel width lines the panel's right edge up
                // with the bar's, hiding it behind the bar. With bar 40 and panel 200 that is
                // -160, and the open position is 40.
                Menu.Margin = new Thickness(MenuBar.Width - Menu.Width, 0, 0, 0);

                if (forceOpened)
                    ContentGrid.Margin = new Thickness(MenuBar.Width + Menu.Width, 0, 0, 0);
                else
                    ContentGrid.Margin = new Thickness(MenuBar.Width, 0, 0, 0);

                // Rewrites the slide animations so that frame 0 of MenuBarEnter is the hidden
                // margin and frame 1 the open one, and MenuLeave runs the reverse. A storyboard
                // whose first child is not a thickness key frame animation with at least two
                // frames is left as it is.
                Storyboard s = (Storyboard)FindResource("MenuBarEnter");
                TimelineCollection ts = s.Children;
                if (ts.Count > 0)
                {
                    Timeline t = ts[0];
                    ThicknessAnimationUsingKeyFrames tt = t as ThicknessAnimationUsingKeyFrames;
                    if (tt != null && tt.KeyFrames.Count >= 2)
                    {
                        ThicknessKeyFrame key = tt.KeyFrames[0];
                        key.Value = new Thickness(MenuBar.Width - Menu.Width, 0, 0, 0);

                        ThicknessKeyFrame key2 = tt.KeyFrames[1];
                        key2.Value = new Thickness(MenuBar.Width, 0, 0, 0);
                    }
                }

                Storyboard s2 = (Storyboard)FindResource("MenuLeave");
                TimelineCollection ts2 = s2.Children;
                if (ts2.Count > 0)
                {
                    Timeline t2 = ts2[0];
                    ThicknessAnimationUsingKeyFrames tt2 = t2 as ThicknessAnimationUsingKeyFrames;
                    if (tt2 != null && tt2.KeyFrames.Count >= 2)
                    {
                        ThicknessKeyFrame key = tt2.KeyFrames[0];
                        key.Value = new Thickness(MenuBar.Width, 0, 0, 0);

                        ThicknessKeyFrame key2 = tt2.KeyFrames[1];
                        key2.Value = new Thickness(MenuBar.Width - Menu.Width , 0, 0, 0);
                    }
                }
            }
        }

        [Browsable(true), Category("Menu")]
        public double MenuGridWidth
        {
            get { return Menu.Width; }
            set
            {
                // Same recalculation as MenuBarWidth, run after the panel width changes.
                Menu.Width = value;
                Menu.Margin = new Thickness(MenuBar.Width - Menu.Width, 0, 0, 0);

                if (forceOpened)
                    ContentGrid.Margin = new Thickness(MenuBar.Width + Menu.Width, 0, 0, 0);
                else
                    ContentGrid.Margin = new Thickness(MenuBar.Width, 0, 0, 0);

                Storyboard s = (Storyboard)FindResource("MenuBarEnter");
                TimelineCollection ts = s.Children;
                if (ts.Count > 0)
                {
                    Timeline t = ts[0];
                    ThicknessAnimationUsingKeyFrames tt = t as ThicknessAnimationUsingKeyFrames;
                    if (tt != null && tt.KeyFrames.Count >= 2)
                    {
                        ThicknessKeyFrame key = tt.KeyFrames[0];
                        key.Value = new Thickness(MenuBar.Width - Menu.Width, 0, 0, 0);

                        ThicknessKeyFrame key2 = tt.KeyFrames[1];
                        key2.Value = new Thickness(MenuBar.Width, 0, 0, 0);
                    }
                }

                Storyboard s2 = (Storyboard)FindResource("MenuLeave");
                TimelineCollection ts2 = s2.Children;
                if (ts2.Count > 0)
                {
                    Timeline t2 = ts2[0];
                    ThicknessAnimationUsingKeyFrames tt2 = t2 as ThicknessAnimationUsingKeyFrames;
                    if (tt2 != null && tt2.KeyFrames.Count >= 2)
                    {
                        ThicknessKeyFrame key = tt2.KeyFrames[0];
                        key.Value = new Thickness(MenuBar.Width, 0, 0, 0);

                        ThicknessKeyFrame key2 = tt2.KeyFrames[1];
                        key2.Value = new Thickness(MenuBar.Width - Menu.Width, 0, 0, 0);
                    }
                }
            }
        }
    }
}
