/*
 * A base for view models that raises PropertyChanged by name, so that WPF bindings read the named
 * property again.
 */
using System.ComponentModel;

namespace StartupStar.Utils
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occures when a propertie is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so it cannot become null between the check and
        /// the call, and nothing is raised when there are no subscribers.
        /// </summary>
        public void InvokePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
