// Stand-in for the maker's AbCommons.Commands (older name: AlbeLix.Commands).
using System;
using System.Windows.Input;
using AbCommons.Helper;

namespace AbCommons.Commands
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }

    /// <summary>A command whose parameter is converted to T (an enum from its name, a number from its text).</summary>
    public class RelayCommandGeneric<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommandGeneric(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter)
        {
            if (parameter is T value || parameter == null)
                _execute((T)parameter);
            else if (typeof(T).IsEnum)
                _execute((T)Enum.Parse(typeof(T), parameter.ToString()));
            else
                _execute((T)Convert.ChangeType(parameter, typeof(T)));
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }

    /// <summary>Opens its parameter (a Uri or a string) in the default browser.</summary>
    public class OpenUrlCommand : ICommand
    {
        public bool CanExecute(object parameter) => parameter != null;

        public void Execute(object parameter)
        {
            var url = parameter is Uri uri ? uri.AbsoluteUri : parameter?.ToString();
            if (!string.IsNullOrWhiteSpace(url))
                InternetHelper.OpenUrl(url);
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }
    }
}
