/*
 * Dialog view model with two commands that report OK or Cancel through the ButtonClicked event,
 * for a message box that waits for that result.
 */
namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    using AbCommons.Commands;
    using AbCommons.ViewModels;
    using PritaNix.Controls.Dialogs.AbMessageBox.Interfaces;
    using System.Windows;
    using System.Windows.Input;

    public class DeleteEntryViewModel : BaseViewModel, IAbMessageBoxResultCommand
    {
        public DeleteEntryViewModel()
        {
            // The null-conditional invoke means that, with no subscriber, clicking does nothing.
            OkClickedCommand = new RelayCommand(o => { ButtonClicked?.Invoke(this, new PritaNix.Controls.Dialogs.AbMessageBox.Interfaces.MessageBoxResultArgs(MessageBoxResult.OK)); });

            CancelClickedCommand = new RelayCommand(o => { ButtonClicked?.Invoke(this, new PritaNix.Controls.Dialogs.AbMessageBox.Interfaces.MessageBoxResultArgs(MessageBoxResult.Cancel)); });
        }

        public ICommand OkClickedCommand { get; set; }

        public ICommand CancelClickedCommand { get; set; }

        public event ButtonClicked ButtonClicked;
    }
}
