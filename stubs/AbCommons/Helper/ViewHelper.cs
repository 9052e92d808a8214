// Stand-in for the maker's AbCommons.Helper.ViewHelper.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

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
            bool dispatched;
            try
            {
                dispatched = InvokeOnGuiThread(action);
            }
            catch (Exception e) when (e is MissingMethodException || (e as FileNotFoundException)?.FileName?.StartsWith("Presentation") == true)
            {
                // No WPF on this runtime (Mono), so InvokeOnGuiThread cannot be compiled: there is
                // no GUI thread.
                dispatched = false;
            }
            if (!dispatched)
                action();
        }

        /// <returns>false when there is no GUI thread or it is the calling one.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool InvokeOnGuiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                return false;
            dispatcher.Invoke(action);
            return true;
        }
    }
}
