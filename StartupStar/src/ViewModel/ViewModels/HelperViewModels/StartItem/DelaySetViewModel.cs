/*
 * Backs a message-box dialog whose OK and Cancel commands raise ButtonClicked with
 * MessageBoxResult.OK or MessageBoxResult.Cancel. Delay is a plain property that raises no change
 * notification.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using PritaNix.Controls.Dialogs.AbMessageBox.Interfaces;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    public class DelaySetViewModel : BaseViewModel, IAbMessageBoxResultCommand
    {
        public event ButtonClicked ButtonClicked;
        public ICommand OkClickedCommand { get; set; }
        public ICommand CancelClickedCommand { get; set; }
        public int Delay { get; set; }

        public DelaySetViewModel()
        {
            // The event is raised only if a handler is attached. With no subscriber, clicking does
            // nothing.
            OkClickedCommand = new RelayCommand(o => { ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK)); });
            CancelClickedCommand = new RelayCommand(o => { ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Cancel)); });
        }
    }
}
