// Stand-in for the maker's bug reporter. SetupExceptionHandling really hooks the application's
// unhandled-exception events to the handler given; a bug report is saved beside the logs and
// shown, not sent (there is no report server).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;

namespace AbBugReporter
{
    public interface IExceptionHandler
    {
        void Handle(Exception exception);
    }

    /// <summary>Shows the exception at once (for XAML debugging).</summary>
    public class DebugExceptionHandler : IExceptionHandler
    {
        public void Handle(Exception exception) => MessageBox.Show(exception.ToString(), "Unhandled exception");
    }

    public static class AbBugReporterDefault
    {
        private class ActionExceptionHandler : IExceptionHandler
        {
            private readonly Action<Exception> _action;

            public ActionExceptionHandler(Action<Exception> action) => _action = action;

            public void Handle(Exception exception) => _action(exception);
        }

        public static IExceptionHandler GetDefaultExceptionHandler(Action<Exception> handleException) => new ActionExceptionHandler(handleException);

        /// <summary>Exceptions on the GUI thread are handled and the application goes on; others are reported as they end it.</summary>
        public static void SetupExceptionHandling(Application application, IExceptionHandler handler)
        {
            application.DispatcherUnhandledException += (s, e) =>
            {
                e.Handled = true;
                handler.Handle(e.Exception);
            };
            AppDomain.CurrentDomain.UnhandledException += (s, e) => handler.Handle(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (s, e) =>
            {
                e.SetObserved();
                handler.Handle(e.Exception);
            };
        }
    }

    public class BugReport
    {
        public AppInformation AppInformation { get; set; }
        public string Text { get; set; }
    }

    public static class BugReporter
    {
        public static BugReport CreateBugReport(AppInformation appInformation, Exception exception, List<string> logItems, string email,
            string userId, string language)
        {
            var text = new StringBuilder()
                .AppendLine($"{appInformation.AppName} {appInformation.VersionString}, {Environment.OSVersion}, language {language}")
                .AppendLine($"User: {email} {userId}").AppendLine().AppendLine(exception?.ToString()).AppendLine();
            foreach (var item in logItems ?? new List<string>())
                text.AppendLine(item);
            return new BugReport { AppInformation = appInformation, Text = text.ToString() };
        }

        public static Task ShowBugReporterPopup(BugReport report, IAbLog log)
        {
            var file = PathHelper.GetUniqueFilePath(ApplicationPathHelper.GetApplicationLocalAppDataPath(report.AppInformation), "BugReport", ".txt");
            File.WriteAllText(file, report.Text);
            log?.Info("Bug report saved: " + file);
            ViewHelper.ExecuteOnGuiThread(() =>
                MessageBox.Show("An error occurred. A report was saved to:\n" + file, report.AppInformation.Title, MessageBoxButton.OK, MessageBoxImage.Error));
            return Task.CompletedTask;
        }
    }
}
