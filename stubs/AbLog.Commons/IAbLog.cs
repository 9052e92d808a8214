// Stand-in for the maker's AbLog logger interface (older name: CytaLin's ICytaLin), written from its callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AbLog.Commons.Interfaces
{
    public interface IAbLog
    {
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Warn(string message, Exception exception);
        void Error(string message);
        void Error(Exception exception);
        void Error(string message, Exception exception);
        void Fatal(string message);

        /// <summary>Writes what is queued; completes when it is on disk.</summary>
        Task Flush();
        void Shutdown();

        /// <summary>The last lines logged, newest last (for bug reports).</summary>
        List<string> FetchBufferedLogItems();

        /// <summary>While locked, the log files may not be read or copied by others.</summary>
        void Lock();
        void Unlock();
        bool IsUnlocked { get; }
    }
}
