// Stand-in for the maker's AbLog.Log, written from AbstractApplication.InitializeLogger: a file
// logger that hands its work on to log4net (rolling file with size and count limits).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace AbLog
{
    public class Log : IAbLog
    {
        private const int BufferedItemCount = 200;
        private readonly ILog _log;
        private readonly Hierarchy _repository;
        private readonly Queue<string> _buffer = new Queue<string>();

        /// <param name="logFileDirectoryFullName">null: the application's LocalAppData folder.</param>
        /// <param name="logFileKeepNFiles">Rolled files kept beside the current one; negative keeps all.</param>
        /// <param name="logDeleteFilesOlderThanNDays">Older log files are deleted at start; negative keeps all.</param>
        /// <param name="libraryToUse">Only "Log4Net" is served.</param>
        public Log(AppInformation appInformation, string coreVersion, AbLogLevel logLevel, string logFileDirectoryFullName,
            string logFileName, int logFileMaxSizeInMegaByte, int logFileKeepNFiles, int logDeleteFilesOlderThanNDays,
            string libraryToUse, bool useLogQueue, bool logCreationInfoForDebugging)
        {
            if (!string.Equals(libraryToUse, "Log4Net", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Logging library not supported: " + libraryToUse);

            var directory = logFileDirectoryFullName ?? ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation);
            Directory.CreateDirectory(directory);
            if (logDeleteFilesOlderThanNDays >= 0)
            {
                foreach (var file in new DirectoryInfo(directory).GetFiles(Path.GetFileNameWithoutExtension(logFileName) + "*")
                             .Where(f => f.LastWriteTime < DateTime.Now.AddDays(-logDeleteFilesOlderThanNDays)))
                    file.Delete();
            }

            _repository = (Hierarchy)LogManager.CreateRepository("AbLog." + appInformation.AppName + "." + Guid.NewGuid());
            var layout = new PatternLayout(logCreationInfoForDebugging
                ? "%date [%thread] %-5level %message (%location)%newline%exception"
                : "%date [%thread] %-5level %message%newline%exception");
            layout.ActivateOptions();
            var appender = new RollingFileAppender
            {
                File = Path.Combine(directory, logFileName),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = logFileMaxSizeInMegaByte + "MB",
                MaxSizeRollBackups = logFileKeepNFiles,
                StaticLogFileName = true,
                // The file is open only while a line is written, so it can be copied at any time.
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();
            _repository.Root.AddAppender(appender);
            _repository.Root.Level = logLevel == AbLogLevel.DEBUG ? Level.Debug : Level.Info;
            _repository.Configured = true;
            _log = LogManager.GetLogger(_repository.Name, "AbLog");
            Info($"{appInformation.AppName} {appInformation.VersionString}, AbCore {coreVersion}");
        }

        public bool IsUnlocked { get; private set; }

        public void Debug(string message) => Write(Level.Debug, message, null);
        public void Info(string message) => Write(Level.Info, message, null);
        public void Warn(string message) => Write(Level.Warn, message, null);
        public void Warn(string message, Exception exception) => Write(Level.Warn, message, exception);
        public void Error(string message) => Write(Level.Error, message, null);
        public void Error(Exception exception) => Write(Level.Error, exception?.Message, exception);
        public void Error(string message, Exception exception) => Write(Level.Error, message, exception);
        public void Fatal(string message) => Write(Level.Fatal, message, null);

        private void Write(Level level, string message, Exception exception)
        {
            if (!_log.Logger.IsEnabledFor(level))
                return;
            _log.Logger.Log(typeof(Log), level, message, exception);
            lock (_buffer)
            {
                _buffer.Enqueue($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level} {message}{(exception == null ? "" : " " + exception)}");
                if (_buffer.Count > BufferedItemCount)
                    _buffer.Dequeue();
            }
        }

        public List<string> FetchBufferedLogItems()
        {
            lock (_buffer)
                return _buffer.ToList();
        }

        public Task Flush() => Task.Run(() => _repository.Flush(5000));

        public void Lock() => IsUnlocked = false;

        public void Unlock()
        {
            _repository.Flush(5000);
            IsUnlocked = true;
        }

        public void Shutdown() => _repository.Shutdown();
    }
}
