/*
 * Minimizes the main window and reports itself disabled while the window is minimized. Execute
 * subscribes to the window's StateChanged, so a later restore raises CanExecuteChanged and
 * re-enables bound controls.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.Commands
{
    public class MinimizeApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            // Restoring the window from the taskbar makes bound controls re-query too.
            Application.Current.MainWindow.StateChanged -= MainWindow_StateChanged;
            // Because the removal comes just before this, only one handler stays attached however
            // often Execute runs.
            Application.Current.MainWindow.StateChanged += MainWindow_StateChanged;
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            // Lets bound controls re-query, disabling minimize while minimized.
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return (Application.Current.MainWindow.WindowState != WindowState.Minimized);
        }

        public event EventHandler CanExecuteChanged;
    }
}
