/*
 * Brings the main window back to the front. On the UI thread, a minimized main window is first
 * restored to normal, then shown and activated. Nothing happens at design time or when there is no
 * current application or main window. The command is always executable, and it passes
 * CanExecuteChanged subscriptions on to the WPF CommandManager.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AbCommons.Helper;

namespace MinoDor.ViewModel.Commands
{
    public class ShowApplicationCommand : ICommand
    {
        public void Execute(object parameter)
        {
            if (!DebugHelper.IsDesignTime())
            {
                // Dispatcher.Invoke runs the work on the UI thread and waits for it, so callers on
                // other threads can use this command.
                Application.Current?.Dispatcher?.Invoke(() =>
                {
                    if (Application.Current.MainWindow != null)
                    {
                        if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                        {
                            Application.Current.MainWindow.WindowState = WindowState.Normal;
                        }
                        Application.Current.MainWindow.Show();
                        Application.Current.MainWindow.Activate();
                    }
                });
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
