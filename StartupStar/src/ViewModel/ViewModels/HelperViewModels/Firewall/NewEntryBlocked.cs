/*
 * Shows a notification with the name and path of a blocked autostart entry and the app name, and
 * posts it through the application's shared NotificationManager.
 */
using MinoDor;
using AbNotification;
using AbNotification.Interface;
using StartupStar.View.Views.FirewallViews;
using System;
using System.Windows.Controls;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall
{
    internal class NewEntryBlocked : ICustomNotification
    {
        public event EventHandler Close;
        public UserControl UserControl { get; }

        private readonly FirewalItemBlockedView _firewalItemBlockView = new FirewalItemBlockedView();
        /// <summary>
        /// Static, so it is read once when the class is first used and then shared by every
        /// instance.
        /// </summary>
        private static readonly NotificationManager _notificationManager = AbstractApplication.NotificationManager;
        /// <summary>
        /// The entry's name and path are written into the view once here, so later changes to the
        /// entry do not reach it.
        /// </summary>
        public NewEntryBlocked(StartupLogic.IAutostartEntry entry)
        {
            UserControl = _firewalItemBlockView;
            _firewalItemBlockView.TxtName.Text = entry.Name;
            _firewalItemBlockView.TxtPath.Text = entry.Path;
            _firewalItemBlockView.TxtAppName.Text = AbstractApplication.AppInformation.AppName;
        }
        public void Show()
        {
            // Passes 6000 as a second argument, which NewEntryFound.Show leaves out.
            _notificationManager.AddNotification(this, 6000);
        }
    }
}
