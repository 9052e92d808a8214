/*
 * Wraps a ListReloadedView as a notification. Its close button raises Close with this object as
 * sender and null arguments, so the notification system can dismiss it.
 */
using AbCommons.Commands;
using AbNotification.Interface;
using StartupStar.View.Views.MenuItemViews;
using System;
using System.Windows.Controls;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels
{
    internal class ListReloadedNotification : ICustomNotification
    {
        public event EventHandler Close;
        public UserControl UserControl { get; set; }

        private ListReloadedView _listReloadedView = new ListReloadedView();
        public ListReloadedNotification()
        {
            UserControl = _listReloadedView;
            //Button Commands
            _listReloadedView.CloseButton.Command = new RelayCommand(o => { Close?.Invoke(this, null); });
        }
    }
}
