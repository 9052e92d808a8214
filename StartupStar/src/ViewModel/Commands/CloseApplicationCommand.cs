/*
 * Ends the WPF application with exit code 1. The command is always executable, so its
 * CanExecuteChanged accessors ignore subscribers.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.Commands
{
    public class CloseApplicationCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Application.Current.Shutdown(1);
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }
    }
}
