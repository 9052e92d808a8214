// Stand-in for the maker's AbCommons.Helper.ViewHelper.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace AbCommons.Helper
{
    public static class ViewHelper
    {
        /// <summary>
        /// Runs the action on the application's GUI thread and waits for it; without a running
        /// application it runs on the calling thread.
        /// </summary>
        public static void ExecuteOnGuiThread(Action action)
        {
            var dispatcher = GetApplicationDispatcher();
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        private static Dispatcher GetApplicationDispatcher()
        {
            try
            {
                return ApplicationDispatcher();
            }
            catch (IOException)
            {
                // No WPF on this runtime (Mono): there is no GUI thread.
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher() => Application.Current?.Dispatcher;
    }
}
