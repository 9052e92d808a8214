/*
 * Hosts the main window: it builds one Logic object over five XML files in the local app data
 * folder, creates the pages the side menu switches between, and manages the tray icon and the
 * close behaviour. Firewall NewEntry events become popups shown one at a time. While a popup is
 * open, further entries wait in a queue guarded by lockObject, and each popup's Closed event shows
 * the next one. A WarningPopup's result goes to Logic.PerformFirewallOperation once it closes.
 * CleanUp saves entries still awaiting a decision for restart and then saves items through Logic.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObrotiaClasses.Auxiliary.TransferFormClasses;
using PritaNix.Controls.NotifyIcon;
using AbSettings;
using GuiTools;
using Hardcodet.Wpf.TaskbarNotification;
using StartupLogic;
using StartupStar.Controls;
using StartupStar.Forms;
using StartupStar.Pages;
using StartupStarLogic;
using StartupStar.WgoPromotion;
using GuiUtils;

namespace StartupStar
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pages are created once in the constructor and reused; the Item_Click handlers only
        /// switch which one formSwitcher shows.
        /// </summary>
        private MainPage _mainPage;
        private BackgroundGuardPanelPage _backgroundGuardPanelPage;
        private SettingsPage _settingsPage;
        private BackupPage _backupPage;

        /// <summary>
        /// Set only by the tray's second menu item, so that Closing skips the
        /// minimize-instead-of-close path; reset to false when the close confirmation is declined.
        /// </summary>
        private bool _shutdown;

        /// <summary>
        /// Assigned at the very start of the constructor, even when App.Closing makes it return
        /// early, whereas Handle is assigned only after that check.
        /// </summary>
        private static MainWindow _instance;
        private Logic _logic;

        /// <summary>
        /// Taken from the window resource "tray" in Loaded, so it is null before then; every use
        /// except checkTaskbarIcon checks for null.
        /// </summary>
        private NotificationScheduler _tray;
        /// <summary>
        /// The popup window currently on screen, or null; CleanUp reads it to keep the entry of an
        /// unanswered WarningPopup.
        /// </summary>
        private PopupWindow _pWindow;

        public static MainWindow Handle { get; set; }

        public static MainWindow Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Guards firewallEntries and locked, which together ensure only one popup is open while
        /// later entries wait.
        /// </summary>
        private object lockObject = new object();
        private Queue<FirewallItem> firewallEntries = new Queue<FirewallItem>();

        /// <summary>
        /// Pairs a firewall entry with its blocked flag, kept in the queue until the current popup
        /// closes.
        /// </summary>
        private class FirewallItem
        {
            public AutostartEntry Entry { get; set; }
            public bool Blocked { get; set; }
        }

        /// <summary>
        /// True from the moment a popup is requested until a close finds the queue empty; while
        /// true, new entries are queued instead of shown.
        /// </summary>
        private bool locked;

        public MainWindow()
        {
            
            _instance = this;

            // When the app is already shutting down, the window is left uninitialised and nothing
            // else is built.
            if (App.Closing)
                return;

            Handle = this;
            InitializeComponent();
        
            // get screen resolution

            try
            {
                double a=SystemParameters.PrimaryScreenWidth;
                double b=SystemParameters.PrimaryScreenHeight;

                // A primary screen shorter than 728 units gets a 600-tall window: a height of 720
                // opens at 600, while 768 keeps the existing height. Any failure reading the
                // metrics is ignored.
                if (b < 728)
                    Height = 600;
            }
            catch (Exception)
            {
            }

            C.Instance.IsVistaOrHigher = AbCommons.WindowsVersionInfo.Version >= AbCommons.WindowsVersion.Vista;
            C.Instance.Is64Bit = AbCommons.WindowsVersionInfo.is64bit();

                // All five XML stores sit in the same local app data folder, and the pages below
                // share this one Logic instance, so they all see the same items.
                _logic =
                new Logic(
                    Path.Combine(AbSettings.G.GetLocalAppDataPath(),
                        @"Backup.xml"),
                    Path.Combine(AbSettings.G.GetLocalAppDataPath(),
                        @"Blocked.xml"),
                    Path.Combine(AbSettings.G.GetLocalAppDataPath(),
                        @"RestartItems.xml"),
                    Path.Combine(AbSettings.G.GetLocalAppDataPath(), @"Entries.xml"),
                    Path.Combine(AbSettings.G.GetLocalAppDataPath(), @"Comments.xml"),
                    C.Instance.DeleteBackup, Log.Logger);
                _mainPage = new MainPage(_logic);
                _backgroundGuardPanelPage = new BackgroundGuardPanelPage(_logic);
                _settingsPage = new SettingsPage();
                _backupPage = new BackupPage(_logic);

                menu.SetSelectedItem(menu.Children[0] as GuiUtils.SideMenu.Item);
               // Adding both message box panels to mainGrid lets both IMessageBox variants draw
               // their overlays inside this window.
               mainGrid.Children.Add(IMessageBox.GetMessageboxPanel());
                mainGrid.Children.Add(PritaNix.InternalMessageBox.IMessageBox.GetMessageboxPanel());
            

            AddHandler(Keyboard.KeyDownEvent, new KeyEventHandler(HandleKeyDownEvent));

            // Subscribed here, before Loaded assigns _tray, which is why the handler null-checks
            // _tray.
            C.Instance.PropertyChanged += Instance_PropertyChanged;
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e != null)
            {
                // Only IsAutostart matters here, matched without regard to case; the firewall is
                // switched on or off to match, and the tray is shown or collapsed with it.
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName.Equals("IsAutostart",
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    _logic.Firewall.EnableDisableFirewall(C.Instance.IsAutostart);
                    if (_tray!=null)
                    {
                        if (C.Instance.IsAutostart)
                        {
                            _tray.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            _tray.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        // ctrl+f1
        // open settings folder
        private void HandleKeyDownEvent(object sender, KeyEventArgs e)
        {
            // Only the Control bit is tested, so Ctrl+Shift+F1 also matches. The app's folder
            // under roaming AppData is opened in Explorer only if it exists, and any failure is
            // swallowed.
            if ((e.Key == Key.F1) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                try
                {
                    string path = string.Format("{0}\\Obrotia\\{1}\\",
                                                Environment.GetFolderPath(
                                                    Environment.SpecialFolder.ApplicationData),
                                                G.S.AppName);

                    if (Directory.Exists(path))
                    {
                        Process.Start("explorer.exe", path);
                    }
                }
                catch (Exception)
                { }
            }
        }

        private void m_window_Closing(object sender, CancelEventArgs e)
        {
            if (App.Closing)
                return;

            // Minimizing instead of closing needs both CloseToMinimize and IsAutostart; a close
            // started from the tray's exit item has _shutdown set and goes on to really close.
            if (C.Instance.CloseToMinimize&&C.Instance.IsAutostart&&!_shutdown)
            {
                WindowState = WindowState.Minimized;
                e.Cancel = true;
                return;
            }
            
            // With the firewall enabled the user must confirm; answering No cancels the close and
            // clears _shutdown, so a later close-button press may minimize again.
            if (_logic.Firewall.IsEnabled)
            {
                var result = MessageBox.Show(C.L.ReallyClose, C.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result==MessageBoxResult.No)
                {
                    e.Cancel = true;
                    _shutdown = false;
                    return;
                    
                }
            }

            // Items are saved before the modal trial dialog below, which blocks this handler until
            // it is dismissed.
            _logic.SaveItems();

            var buyForm = new BuyFormViewer
                {
                    Title = C.AppTitle,
                    m_infoText = { Text = string.Format(C.L.TestDaysLeft, C.DaysToGo.Days, C.AppTitle) }
                };
            buyForm.ShowDialog();

            if (_tray!=null)
            {
                // The tray icon is hidden and then disposed so that it does not remain once the
                // window has closed.
                _tray.Visibility = Visibility.Hidden;
                _tray.Dispose();
            }
        }

        private void m_window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clicking the promotion element opens its box with the size the element reports.
            WashAndGoPromotion.Click += (o, args) =>
                {
                    var size = WashAndGoPromotion.SizeInMB;
                    WashAndGoPromotionBox.Show(size);
                };

            // Subscribing to NewEntry before the firewall is enabled means entries raised right
            // after enabling still reach the handler.
            _logic.Firewall.NewEntry += Firewall_NewEntry;
            _logic.Firewall.EnableDisableFirewall(C.Instance.IsAutostart);

            _tray = ((NotificationScheduler)FindResource("tray"));
            if (_tray != null)
            {
                if (_tray.ContextMenu != null)
                {
                    if (_tray.ContextMenu.Items != null)
                    {
                        // Handlers are wired only when the tray menu has exactly two items: the
                        // first restores a minimized window and the second exits for real. The
                        // left-click toggle is tied to the same check.
                        if (_tray.ContextMenu.Items.Count == 2)
                        {
                            ContextMenu cm = _tray.ContextMenu;
                            MenuItem item1 = cm.Items[0] as MenuItem;
                            if (item1 != null)
                            {
                                item1.Click += item1_Click;
                            }

                            MenuItem item2 = cm.Items[1] as MenuItem;
                            if (item2 != null)
                            {
                                item2.Click += item2_Click;
                            }

                            _tray.TrayLeftMouseDown += _tray_TrayLeftMouseDown;
                        }
                    }
                }
            }

            // For a minimized start the window is collapsed first, then a thread-pool item posts
            // back to the dispatcher so the minimizing runs after Loaded has returned. The window
            // is made visible again only after it is minimized, so it is not shown at normal size
            // first.
            if (App.IsMinimizedStart)
            {
                this.Visibility = Visibility.Collapsed;
                ThreadPool.QueueUserWorkItem(delegate
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                                {
                                    if (_tray != null)
                                    {
                                        if (C.Instance.IsAutostart)
                                        {
                                            _tray.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            // This branch uses Hidden, while the other branches
                                            // use Collapsed.
                                            _tray.Visibility = Visibility.Hidden;
                                        }
                                    }
                                    WindowState = WindowState.Minimized;
                                    this.Visibility = Visibility.Visible;
                                }));
                        });
            }
            else
            {
                if (_tray != null)
                {
                    if (C.Instance.IsAutostart)
                    {
                        _tray.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _tray.Visibility = Visibility.Collapsed;
                    }
                }
                // Applies the tray and taskbar rule for the initial state; the minimized-start
                // path does not make this call here.
                checkTaskbarIcon();
            }

            // Logic loads its data only after the NewEntry handler and the tray are in place, and
            // notifications are unpaused last.
            _logic.Load();

            PritaNix.Controls.NotifyIcon.NotificationScheduler.Instance.PauseNotifications = false;
        }

        private void _tray_TrayLeftMouseDown(object sender, RoutedEventArgs e)
        {
            // Left-clicking the tray icon toggles the window between minimized and normal.
            if (WindowState==WindowState.Minimized)
            {
                WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Minimized;
            }
        }

        private void item2_Click(object sender, RoutedEventArgs e)
        {
            // Setting _shutdown first makes m_window_Closing skip its minimize-instead-of-close
            // branch.
            _shutdown = true;
            Close();
        }

        private void item1_Click(object sender, RoutedEventArgs e)
        {
            // Only restores a minimized window; a window already at normal size is left as it is.
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
        }

        private void Item_Click(object sender, EventArgs e)
        {
            formSwitcher.ShowForm(_mainPage);
        }

        private void Item_Click_1(object sender, EventArgs e)
        {
            // The guard page is switched back to its main view each time, before it is shown.
            _backgroundGuardPanelPage.ShowGuardMainPage();
            formSwitcher.ShowForm(_backgroundGuardPanelPage);
        }

        private void Item_Click_2(object sender, EventArgs e)
        {
            formSwitcher.ShowForm(_settingsPage);
        }

        private void Item_Click_3(object sender, EventArgs e)
        {
            formSwitcher.ShowForm(_backupPage);
        }

        private void Item_Click_4(object sender, EventArgs e)
        {
            try
            {
                Process.Start("\"" + C.Instance.ManualPath + "\"");
            }
            catch (Exception ex)
            {
                // Failures to open the manual are logged, not shown.
                G.log(ex);
            }
        }

        void m_window_StateChanged(object sender, EventArgs e)
        {
            checkTaskbarIcon();
        }

        private void checkTaskbarIcon()
        {
            // The window leaves the taskbar as a tool window only when it is minimized,
            // MinimizeToTray is on and the tray icon is visible; otherwise it returns to a normal
            // bordered window in the taskbar. _tray must already be set, as it is read without a
            // null check.
            if (WindowState == WindowState.Minimized && C.Instance.MinimizeToTray && _tray.Visibility == Visibility.Visible)
            {
                this.WindowStyle = WindowStyle.ToolWindow;
                this.ShowInTaskbar = false;
            }
            else
            {
                this.WindowStyle = WindowStyle.SingleBorderWindow;
                this.ShowInTaskbar = true;
            }
        }

        void showPopup(AutostartEntry entry, bool blocked)
        {
            // Calls from another thread are posted to the dispatcher and re-enter this method
            // there. BeginInvoke returns at once, so the caller's lock is released before the
            // posted call runs.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        showPopup(entry, blocked);
                    }));

                return;
            }
                
            var currentFile = System.IO.Path.GetFullPath(Assembly.GetEntryAssembly().Location);
            // The app's own executable, compared by full path without regard to case, never gets a
            // popup.
            if (entry != null&&!entry.Path.Equals(currentFile, StringComparison.InvariantCultureIgnoreCase))
            {
                var item = new ItemModel(entry);
                
                // Blocked entries get an InfoPopup built with InfoVisibilityTime; if block
                // notifications are off, PopupOnClosed() is called right away so the queue keeps
                // moving.
                if (blocked)
                {
                    if (C.Instance.ShowBlockNotification)
                    {
                        var popup = new InfoPopup(item, C.Instance.InfoVisibilityTime);
                        popup.Closed += PopupOnClosed;
                        _pWindow = new PopupWindow(popup);
                        _pWindow.Show();
                    }
                    else
                    {
                        // If lockObject is already held on this thread, the re-entrant Monitor
                        // lock lets this proceed. With notifications off, a run of queued blocked
                        // entries is drained by this recursion until a warning shows or the queue
                        // empties.
                        PopupOnClosed();
                    }
                }
                else
                {
                    // Unblocked entries get a WarningPopup, whose result is applied in the close
                    // handler.
                    var popup = new WarningPopup(item);
                    popup.Closed +=PopupOnClosed;
                    _pWindow = new PopupWindow(popup);
                    _pWindow.Show();
                }
            }
        }

        void Firewall_NewEntry(AutostartEntry entry, bool blocked)
        {
            // The queue and locked are touched only under lockObject, because entries may arrive
            // off the UI thread (showPopup handles the switch).
            lock (lockObject)
            {
                var currentFile = System.IO.Path.GetFullPath(Assembly.GetEntryAssembly().Location);

                // Filtering here, before locked is set, means every entry that sets locked or
                // joins the queue also passes showPopup's identical check.
                if (entry==null||entry.Path.Equals(currentFile, StringComparison.InvariantCultureIgnoreCase))
                    return;

                // Example: three entries arrive together. The first sets locked and is shown, the
                // other two are queued, and each close shows the next until the last close clears
                // locked.
                if (locked)
                {
                    firewallEntries.Enqueue(new FirewallItem { Entry = entry, Blocked = blocked });
                }
                else
                {
                    locked = true;
                    showPopup(entry, blocked);
                }
            }
        }

        private void PopupOnClosed()
        {
            lock (lockObject)
            {
                // Either the next queued entry is shown, keeping locked true, or locked is cleared
                // so that the next NewEntry is shown at once.
                if (firewallEntries.Count > 0)
                {
                    var item = firewallEntries.Dequeue();
                    showPopup(item.Entry, item.Blocked);
                }
                else
                {
                    locked = false;   
                }
            }
        }

        void PopupOnClosed(PopupUserControl popup, ItemModel model, FirewallResult result)
        {
            // _pWindow is cleared before PopupOnClosed() because showing the next popup assigns
            // the new window to _pWindow; clearing it afterwards would lose that reference.
            _pWindow = null;
            popup.Closed-=PopupOnClosed;

            PopupOnClosed();

            // Only a WarningPopup carries a user decision, so only it triggers
            // PerformFirewallOperation, and this runs after the next popup has already been
            // requested.
            if (popup is WarningPopup)
                _logic.PerformFirewallOperation(model, result);
        }

        public void CleanUp()
        {
            //  save restart items 
            lock (lockObject)
            {
                // Only unblocked queued entries are kept, since these still await a decision
                // through a WarningPopup; blocked ones are dropped. The queue is read, not
                // emptied.
                var items = firewallEntries;
                var list = new List<AutostartEntry>();
                if (items != null && items.Count > 0)
                {
                    foreach (var firewallItem in items)
                    {
                        if (!firewallItem.Blocked)
                        {
                            if (firewallItem.Entry != null)
                                list.Add(firewallItem.Entry);
                        }
                    }
                }

                // The entry of an open WarningPopup is also unanswered, so it joins the list.
                if (_pWindow != null && _pWindow.ItemControl != null && _pWindow.ItemControl is WarningPopup)
                {
                    var warningPopup = _pWindow.ItemControl as WarningPopup;
                    var model = warningPopup.Entry;
                    if (model!=null&&model.Item!=null)
                    {
                        list.Add(model.Item);
                    }
                }

                // Nothing is passed to RestartLogic when the list is empty.
                if (list.Count > 0)
                {
                    if (_logic != null)
                    {
                        if (_logic.RestartLogic != null)
                        {
                            _logic.RestartLogic.SaveItems(list);
                        }
                    }
                }
            }

            // Items are saved outside the lock, after the restart list.
            if(_logic!=null)
                _logic.SaveItems();
        }
    }


   
}
