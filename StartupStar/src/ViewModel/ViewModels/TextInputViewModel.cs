/*
 * Backs a text-entry dialog. The OK and Cancel commands raise ButtonClicked with the matching
 * MessageBoxResult. Text holds the entered string without raising change notifications.
 */
using System.Windows;
using System.Windows.Input;
using AbCommons.Commands;
using AbCommons.ViewModels;
using PritaNix.Controls.Dialogs.AbMessageBox.Interfaces;

namespace StartupStar.ViewModel.ViewModels
{
    public class TextInputViewModel : BaseViewModel, IAbMessageBoxResultCommand
    {
        public ICommand OkClickedCommand { get; set; }
        public ICommand CancelClickedCommand { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// Both commands raise this; with no subscriber, a click does nothing.
        /// </summary>
        public event ButtonClicked ButtonClicked;


        public TextInputViewModel()
        {
            OkClickedCommand = new RelayCommand(o => ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.OK)));
            CancelClickedCommand = new RelayCommand(o => ButtonClicked?.Invoke(this, new MessageBoxResultArgs(MessageBoxResult.Cancel)));
        }
    }
}
