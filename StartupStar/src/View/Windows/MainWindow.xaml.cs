/*
 * Code-behind for the main window. It connects the window to a system-tray icon and to the
 * firewall view model reached through DataContext. The constructor builds the tray icon and its
 * menu before InitializeComponent, then hooks language, closing, state and load events. While the
 * firewall is running or paused, closing the window becomes a minimize. StateChangedEvent then
 * decides whether the minimized window hides in the tray. The one-shot MinimizeByClose flag passes
 * that decision from the closing handler to the state handler. Tray menu visibility follows the
 * view model's ActiveFirewall property.
 */
namespace StartupStar.View.Windows
{
    using MinoDor;
    using StartupStar.Helper;
    using StartupStar.ViewModel.ViewModels;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Forms;

    public partial class MainWindow
    {
        /// <summary>
        /// Pack URI of the icon resource in the StartupStar assembly. The constructor loads it for
        /// the tray icon.
        /// </summary>
        private static readonly Uri _iconUri = new Uri("pack://application:,,,/StartupStar;component/Resources/Images/icon.ico", UriKind.RelativeOrAbsolute);
        /// <summary>
        /// Static, so each constructed window replaces the icon that earlier instances set.
        /// </summary>
        public static NotifyIcon WindowNotifyIcon;
        private ContextMenu _contextMenu;
        private MenuItem _activateFirewall;
        private MenuItem _pauseFirewall;

        /// <summary>
        /// Rebuilds the whole tray menu. It runs once at construction and again on every language
        /// change, so the labels pick up new translations. The earlier menu is disposed and the two
        /// firewall item fields are cleared first.
        /// </summary>
        private void SetContextMenu()
        {
            if (_contextMenu != null)
            {
                _activateFirewall = null;
                _pauseFirewall = null;
                _contextMenu.Dispose();
            }

            var itemClose = new MenuItem(LanguageHelper.GetString("Close"));
            itemClose.Click += CloseMyProgram;

            var itemOpen = new MenuItem(LanguageHelper.GetString("Open"));
            itemOpen.Click += ItemOpen_Click;

            var itemActivateDeactivate = LanguageHelper.GetString("Firewall.EnableFirewall");
            _activateFirewall = new MenuItem(itemActivateDeactivate);
            _activateFirewall.Click += ItemActivate_Click;

            _pauseFirewall = new MenuItem(LanguageHelper.GetString("Firewall.DisableFirewall"));
            // The pause submenu has one item that pauses until restart and a nested list of 1, 5,
            // 10, 30 and 60 minutes. Each handler passes its minute count to PauseFirewall, and
            // the restart item passes 0.
            var subItemPauseTimeRestart =
                new MenuItem(LanguageHelper.GetString("Firewall.DisableToRestart"));
            var subItemPauseTime = new MenuItem(LanguageHelper.GetString("Firewall.DisableForTime"));
            var subItemPauseTime1 = new MenuItem("1 " + LanguageHelper.GetString("Firewall.Disable.Minute"));
            var subItemPauseTime5 = new MenuItem("5 " + LanguageHelper.GetString("Firewall.Disable.Minutes"));
            var subItemPauseTime10 = new MenuItem("10 " + LanguageHelper.GetString("Firewall.Disable.Minutes"));
            var subItemPauseTime30 = new MenuItem("30 " + LanguageHelper.GetString("Firewall.Disable.Minutes"));
            var subItemPauseTime60 = new MenuItem("60 " + LanguageHelper.GetString("Firewall.Disable.Minutes"));

            subItemPauseTimeRestart.Click += PauseTimeRestart_Click;
            subItemPauseTime1.Click += PauseTime1_Click;
            subItemPauseTime5.Click += PauseTime5_Click;
            subItemPauseTime10.Click += PauseTime10_Click;
            subItemPauseTime30.Click += PauseTime30_Click;
            subItemPauseTime60.Click += PauseTime60_Click;
            subItemPauseTime.MenuItems.Add(subItemPauseTime1);
            subItemPauseTime.MenuItems.Add(subItemPauseTime5);
            subItemPauseTime.MenuItems.Add(subItemPauseTime10);
            subItemPauseTime.MenuItems.Add(subItemPauseTime30);
            subItemPauseTime.MenuItems.Add(subItemPauseTime60);
            _pauseFirewall.MenuItems.Add(subItemPauseTimeRestart);
            _pauseFirewall.MenuItems.Add(subItemPauseTime);


            // The order in this array is the order the items appear in the tray menu.
            _contextMenu = new ContextMenu(new MenuItem[] { itemOpen, _activateFirewall, _pauseFirewall, itemClose });

            WindowNotifyIcon.ContextMenu = _contextMenu;
            // Sets visibility right away, so a rebuilt menu matches the current firewall state.
            ShowFirewallMenuItems();
        }

        /// <summary>
        /// Enable while the guard is off, Pause while it is on.
        /// </summary>
        private void ShowFirewallMenuItems()
        {
            // Until DataContext is a MainViewModel, the null-conditional chain yields null, which
            // is not equal to true. In that case only the enable item is visible.
            bool active = (DataContext as MainViewModel)?.MDataViewModel.MFirewallViewModel.ActiveFirewall == true;
            _activateFirewall.Visible = !active;
            _pauseFirewall.Visible = active;
        }

        private void ViewMenu_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only the last entry of ViewMenu selects the Settings view. For example, with five
            // entries, index 4 gives Settings and 0 to 3 give Normal.
            if (DataContext is MainViewModel mainViewModel)
                mainViewModel.ActualView = ViewMenu.SelectedIndex == ViewMenu.Items.Count - 1 ? Model.Enum.VisibleView.Settings : Model.Enum.VisibleView.Normal;
        }

        private void ItemOpen_Click(object sender, EventArgs e)
        {
            // Restoring the state raises StateChanged, and StateChangedEvent then takes the window
            // out of the tray.
            WindowState = WindowState.Normal;
        }

        /// <summary>
        /// The "until restart" item sends 0 minutes.
        /// </summary>
        private void PauseTimeRestart_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.PauseFirewall(0);
        }

        private void PauseTime60_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.PauseFirewall(60);
        }

        private void PauseTime30_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.PauseFirewall(30);
        }

        private void PauseTime10_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.PauseFirewall(10);
        }

        private void PauseTime5_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.PauseFirewall(5);
        }

        private void PauseTime1_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.PauseFirewall(1);
        }

        /// <summary>
        /// If the view model reports this change as "ActiveFirewall", FirewallVM_PropertyChanged
        /// swaps the enable and pause items.
        /// </summary>
        private void ItemActivate_Click(object sender, EventArgs e)
        {
            ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel.ActiveFirewall = true;
        }

        /// <summary>
        /// Only the tray Close item sets this flag. It lets MainWindow_Closed skip the path that
        /// turns closing into minimizing.
        /// </summary>
        private bool _allowCloseForce = false;

        private void CloseMyProgram(object sender, EventArgs e)
        {
            // The flag must be set before Close, because Close raises Closing, and that handler
            // reads it.
            _allowCloseForce = true;
            Close();
        }

        public MainWindow()
        {
            // Errors while creating the tray icon or loading its image are swallowed, so the
            // window still opens. A null resource stream only leaves the icon without an image.
            try
            {
                WindowNotifyIcon = new NotifyIcon();
                var sri = System.Windows.Application.GetResourceStream(_iconUri);
                if (sri != null)
                {
                    WindowNotifyIcon.Icon = new Icon(sri.Stream);
                }

                WindowNotifyIcon.MouseClick += MyNotifyIcon_MouseClick;
                WindowNotifyIcon.Visible = true;
            }
            catch (Exception)
            {
            }
            // Runs before InitializeComponent, while DataContext is not yet a MainViewModel. The
            // enable item therefore shows until Window_DataContextChanged recalculates.
            SetContextMenu();

            InitializeComponent();

            AbstractApplication.Language.LanguageChanged += Language_LanguageChanged;
            // Hooked to Closing rather than Closed, because the handler must be able to cancel the
            // close.
            Closing += MainWindow_Closed;
            StateChanged += StateChangedEvent;
            // Once the window is loaded, the application's minimized mode decides whether it
            // starts in the tray or activated.
            Loaded += (a, d) => { MinimizeOrActivateToTray(AbstractApplication.MinimizedMode); };
            Loaded += (a, d) =>
            {
                DataViewModel.LoadBackupList();
            };
        }

        /// <summary>
        /// With true, the tray icon shows, the taskbar button hides and the window takes
        /// tool-window style. With false, all of this reverses and the window is brought to the
        /// front. The tray icon is visible only while the window is in the tray.
        /// </summary>
        private void MinimizeOrActivateToTray(bool minimize)
        {
            WindowNotifyIcon.Visible = minimize;
            ShowInTaskbar = !minimize;
            WindowStyle = minimize ? WindowStyle.ToolWindow : WindowStyle.SingleBorderWindow;
            if (!minimize)
            {
                Activate();
            }
        }

        /// <summary>
        /// MainWindow_Closed sets this when it turns a close into a minimize. StateChangedEvent
        /// reads it once through MinimizeByClose.
        /// </summary>
        private bool _minimizeByClose = false;

        /// <summary>
        /// A one-shot read. False stays false. When the field is true, the getter sets it to !true
        /// = false and returns !false = true, so the next read gives false.
        /// </summary>
        private bool MinimizeByClose
        {
            get
            {
                if (!_minimizeByClose) return _minimizeByClose;
                return !(_minimizeByClose = !_minimizeByClose);
            }
        }

        private void StateChangedEvent(object sender, EventArgs e)
        {
            // The window goes to the tray only when it is minimized and either the firewall is
            // active with minimize-to-tray on, or the minimize came from a blocked close. The
            // non-short-circuit | reads MinimizeByClose even when the firewall condition is
            // already true, so the flag is always used up on a minimize. The outer && leaves it
            // untouched for other states. Any non-minimized state, such as Normal, passes false
            // and leaves the tray.
            MinimizeOrActivateToTray(WindowState == WindowState.Minimized
                                    && ((((MainViewModel)DataContext).MDataViewModel
                                            .MFirewallViewModel.MinimizeToTrayIfIsActive
                                        && ((MainViewModel)DataContext).MDataViewModel
                                                .MFirewallViewModel.ActiveFirewall)
                                        | MinimizeByClose));
        }

        private void Language_LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
        {
            // Rebuilds the tray menu so its labels use the new language.
            SetContextMenu();
        }

        private void MainWindow_Closed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The tray Close item was used: save the autostart list and let the close go through.
            if (_allowCloseForce)
            {
                DataViewModel.SaveAutoStartList();
                return;
            }

            var firewall = ((MainViewModel)DataContext).MDataViewModel.MFirewallViewModel;

            // While the firewall is running or paused, the close is cancelled and the window is
            // minimized instead. The flag makes StateChangedEvent send it to the tray even if
            // minimize-to-tray is off.
            if (firewall.FirewallStatus == FirewallStatus.Running
                || firewall.FirewallStatus == FirewallStatus.Paused)
            {
                e.Cancel = true;
                _minimizeByClose = true;
                WindowState = WindowState.Minimized;
            }
            else
            {
                // The firewall is neither running nor paused: save the autostart list and close
                // normally.
                DataViewModel.SaveAutoStartList();
            }
        }

        private void MyNotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left click restores the window. NotifyIcon opens the context menu on a right
            // click.
            if (e.Button == MouseButtons.Left)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Starts following the new view model's firewall changes and sets menu visibility for
            // it at once.
            if (e.NewValue is MainViewModel mainViewModel)
            {
                mainViewModel.MDataViewModel.MFirewallViewModel.PropertyChanged += FirewallVM_PropertyChanged;
                ShowFirewallMenuItems();
            }
        }

        private void FirewallVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // ActiveFirewall is the only property that affects the tray menu.
            if (e.PropertyName == "ActiveFirewall")
            {
                ShowFirewallMenuItems();
            }
        }
    }
}
