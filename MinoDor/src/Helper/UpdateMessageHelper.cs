/*
 * Shows localized update notices on the GUI thread. Titles and texts come from application
 * resources, and the title is prefixed with the program name. The manual-update box asks Yes/No
 * and opens the given url on Yes, while the other box only informs. Both do nothing without a
 * current Application, and they log instead of showing anything when a translation is missing.
 */
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using System.Windows;

namespace MinoDor.Helper
{
    public class UpdateMessageHelper
    {
        /// <summary>
        /// Shows dialog box to inform about the manual update
        /// </summary>
        public static void ShowManualUpdateAvailable(string programName, string url, string version = null, IAbLog logger = null)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                if (Application.Current == null) return;

                // Search for translation
                string title, message;
                title = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.Title") as string;
                // A missing translation stays empty, so the check below finds it.
                if (!string.IsNullOrWhiteSpace(title)) title = programName + " - " + title;
                if (string.IsNullOrWhiteSpace(version))
                {
                    message = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.Text") as string;
                }
                else
                {
                    message = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateManuallyHandler.TextWithVersion") as string;
                    // string.Format inserts version into the resource text, and only when that
                    // text was found.
                    if (!string.IsNullOrWhiteSpace(message)) message = string.Format(message, version);
                }

                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(message))
                {
                    logger?.Error("Error showing ManualUpdateAvailable message box. Could not find translations.");
                }
                else if (MessageBox.Show(Application.Current?.MainWindow, message, title, MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    InternetHelper.OpenUrl(url);
                }
            });
        }

        public static void ShowUpdateAvailable(string programName, string version = null, IAbLog logger = null)
        {
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                if (Application.Current == null) return;

                // Search for translation
                string title, message;
                title = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.Title") as string;
                // Here the prefix is always added, so the title can never be blank. Only a missing
                // message text can stop the box.
                title = programName + " - " + title;
                if (string.IsNullOrWhiteSpace(version))
                {
                    message = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.Text") as string;
                }
                else
                {
                    message = Application.Current.TryFindResource("MinoDor.DefaultDownloadUpdateHandler.TextWithVersion") as string;
                    if (!string.IsNullOrWhiteSpace(message)) message = string.Format(message, version);
                }

                if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(message))
                {
                    logger?.Error("Error showing UpdateAvailable message box. Could not find translations.");
                }
                else
                { 
                    // Informational only; the result is ignored and no owner window is passed.
                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            });
        }
    }
}
