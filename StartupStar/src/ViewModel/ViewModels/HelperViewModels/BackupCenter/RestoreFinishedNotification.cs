/*
 * Wraps a new RestoreFinishedView in an ICustomNotification so the notification system can show
 * it, and each instance builds its own view and exposes it through UserControl.
 */
using AbNotification.Interface;
using StartupStar.View.Views.BackupBoxViews;
using System;
using System.Windows.Controls;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.BackupCenter
{
    internal class RestoreFinishedNotification : ICustomNotification
    {
        public event EventHandler Close;
        public UserControl UserControl { get; set; }

        private RestoreFinishedView _restoreFinishedView = new RestoreFinishedView();
        public RestoreFinishedNotification()
        {
            UserControl = _restoreFinishedView;
        }
    }
}
