/*
 * Switches the main window between maximized and normal; a normal or minimized window becomes
 * maximized.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.Commands
{
    public class ToggleApplicationSizeCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = Application.Current.MainWindow.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
            // Raised after each toggle so bound controls re-query, although CanExecute always
            // returns true.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
