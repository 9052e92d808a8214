// Stand-in for the maker's AbCommons.Helper.TaskHelper.
using System;
using System.Threading.Tasks;
using AbLog.Commons.Interfaces;

namespace AbCommons.Helper
{
    public static class TaskHelper
    {
        /// <summary>Starts the method without waiting; an exception it throws is logged.</summary>
        public static void RunAsyncMethodAndLogErrors(Func<Task> method, IAbLog log)
        {
            Task.Run(method).ContinueWith(t => log?.Error("Background task failed", t.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
