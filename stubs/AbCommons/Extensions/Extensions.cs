// Stand-in for the maker's AbCommons.Extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using AbLog.Commons.Interfaces;

namespace AbCommons.Extensions.System.Threading.Tasks
{
    using global::System.Threading.Tasks;

    public static class AggregateExceptionExtensions
    {
        /// <summary>The innermost exceptions of a possibly nested AggregateException.</summary>
        public static List<Exception> GetInnerExceptions(this AggregateException exception)
        {
            return exception?.Flatten().InnerExceptions.ToList() ?? new List<Exception>();
        }
    }

    public static class TaskExtensions
    {
        /// <summary>Logs each exception of a faulted task; the returned task never faults.</summary>
        public static Task LogExceptions(this Task task, IAbLog log)
        {
            return task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    foreach (var exception in t.Exception.GetInnerExceptions())
                        log?.Error(exception);
            });
        }
    }
}
