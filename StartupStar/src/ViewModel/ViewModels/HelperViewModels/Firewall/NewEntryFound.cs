/*
 * Asks the user what to do with a newly found autostart entry. Each button records a choice in a
 * flag and raises Close, and a handler attached in the constructor acts on those flags when Close
 * fires. Delete and block increment FirewallInfos.AuslöserReagiert and call the entry or
 * FirewallController, while allow only calls the controller. Every Close, including the plain
 * close button, then reloads the data and refreshes the firewall view.
 */
using AbCommons.Commands;
using MinoDor;
using PritaNix.Controls.Dialogs.AbMessageBox;
using AbNotification;
using AbNotification.Interface;
using StartupStar.Controller;
using StartupStar.View.Views.FirewallViews;
using System;
using System.Windows.Controls;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall
{
    internal class NewEntryFound : ICustomNotification
    {
        public event EventHandler Close;
        public UserControl UserControl { get; }

        private readonly FirewallItemFoundView _firewallItemFoundView = new FirewallItemFoundView();
        private readonly StartupLogic.IAutostartEntry _entry;
        private static readonly NotificationManager _notificationManager = AbstractApplication.NotificationManager;
        private bool _block;
        private bool _delete;
        private bool _allow;
        public NewEntryFound(StartupLogic.IAutostartEntry entry, bool startedFromSuspiciousFolder = false)
        {
            _entry = entry;

            UserControl = _firewallItemFoundView;
            // startedFromSuspiciousFolder only selects which translation key becomes the title,
            // and the rest of the view is filled the same way in both cases.
            string title = AbstractApplication.Language.GetTranslation(startedFromSuspiciousFolder ? "StartupStar.Firewall.ShowNotificationSuspicious.Notification.Title" : "StartupStar.Firewall.WasTriggered");
            _firewallItemFoundView.Title.Content = title;
            _firewallItemFoundView.TxtName.Text = _entry.Name;
            _firewallItemFoundView.TxtPath.Text = _entry.Path;
            _firewallItemFoundView.TxtAppName.Text = AbstractApplication.AppInformation.AppName;
            // Ignore maps to _allow. The close button on the next line sets no flag, so closing
            // that way only reloads and refreshes.
            _firewallItemFoundView.BtnIgnore.Command = new RelayCommand((o) => { _allow = true; Close?.Invoke(this, null); });
            _firewallItemFoundView.CloseButton.Command = new RelayCommand((o) => { Close?.Invoke(this, null); });
            _firewallItemFoundView.BtnDelete.Command = new RelayCommand((o) => { _delete = true; Close?.Invoke(this, null); });
            _firewallItemFoundView.BtnBlock.Command = new RelayCommand((o) => { _block = true; Close?.Invoke(this, null); });
            // Subscribed in the constructor, before Show hands this object out, so it runs ahead
            // of any handler added later. The flags stay set, so each later Close runs the chosen
            // actions again. Checks run in the order delete, block, allow.
            Close += new EventHandler((a, d) =>
            {
                if (_delete)
                {
                    // The counter goes up for delete and block but not for allow.
                    FirewallViewModel.This.FirewallInfos.AuslöserReagiert++;
                    _entry.Delete();
                }
                if (_block)
                {
                    FirewallViewModel.This.FirewallInfos.AuslöserReagiert++;
                    FirewallController.BlockTheEntry(_entry);
                }
                if (_allow)
                {
                    FirewallController.AllowTheEntry(_entry);
                }
                // Runs whatever the choice was. If This or MFirewallViewModel is null, the view
                // refresh is skipped.
                DataViewModel.Reload();
                DataViewModel.This?.MFirewallViewModel?.Invoker();
            });
        }
        public void Show()
        {
            // Passes no second argument, unlike NewEntryBlocked.Show.
            _notificationManager.AddNotification(this);
        }
    }
}
