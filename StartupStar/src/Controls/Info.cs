/*
 * User control that shows a title and text, replays a "Move" storyboard on a timer, and opens an
 * InfoWindow dialog on left click. Loading starts a two-second timer when the static MOVEANI flag
 * is set, and each tick begins the storyboard on the UI thread. Mouse entry and unloading disable
 * the timer, and in this class only Loaded enables it again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : UserControl
    {
        /// <summary>
        /// Read only when the control loads, so a change affects controls loaded afterwards.
        /// </summary>
        public static bool MOVEANI = true;

        public static DependencyProperty TextProperty =
                DependencyProperty.Register("Text", typeof(string), typeof(Info));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public static DependencyProperty TitleProperty =
                DependencyProperty.Register("Title", typeof(string), typeof(Info));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        System.Timers.Timer m_timer = new System.Timers.Timer();

        public Info()
        {
            // The tooltip appears at once and stays for up to 120 × 1000 ms, which is two minutes.
            ToolTipService.SetShowDuration(this, 120 * 1000);
            ToolTipService.SetInitialShowDelay(this, 0);

            m_timer = new System.Timers.Timer(); 
            m_timer.Elapsed += new System.Timers.ElapsedEventHandler(m_timer_Elapsed);
            // AutoReset is left at its default of true, so the storyboard restarts every 2000 ms
            // while the timer is enabled.
            m_timer.Interval = 2000;

            InitializeComponent();
        }

        private void m_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the resource lookup and Begin must go
            // through the Dispatcher.
            Dispatcher.Invoke(new ThreadStart(delegate()
            {
                Storyboard sb = FindResource("Move") as Storyboard;

                sb.Begin(this);
            }));
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            m_timer.Enabled = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (MOVEANI)
            {
                m_timer.Enabled = true; 
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            m_timer.Enabled = false;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the dialog closes.
            InfoWindow infoWindow = new InfoWindow(Title,Text);
            infoWindow.ShowDialog();
        }
    }
}
