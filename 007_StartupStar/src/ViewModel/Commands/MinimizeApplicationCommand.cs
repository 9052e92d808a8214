using System;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // Lets bound controls re-query, disabling minimize while minimized. Restoring the
            // window raises nothing here.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return (Application.Current.MainWindow.WindowState != WindowState.Minimized);
        }

        public event EventHandler CanExecuteChanged;
    }
}
