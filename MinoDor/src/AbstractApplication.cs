/*
 * Shared WPF application lifecycle that concrete apps derive from. A subclass supplies its
 * AppInformation, its main window and its own setup through three abstract methods, and can
 * override any of the many virtual hooks. Startup runs a fixed chain: single-instance check,
 * logger, bug reporter, settings (with an optional pending import), language, telemetry, pricing,
 * notifications and command-line modes, then registration and the LanvenexRegistration check, and
 * last the splash, main window, license and update steps. Results are kept in static properties
 * that later steps read. Trial and tip screens hang off main-window events, and shutdown goes
 * through either the session-ending handler or Exit, with a flag that stops Exit from repeating
 * the work after a session end.
 */
using AbAnalytics;
using AbBugReporter;
using AbCommons;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbControlledAccess.Services;
using AbControlledAccess.Services.Interfaces;
using MinoDor.Helper;
using MinoDor.Model;
using MinoDor.Model.LanvenexRegistration;
using MinoDor.Model.Enums;
using MinoDor.Model.LicenseScreen;
using MinoDor.Model.Pricing.Remote;
using MinoDor.Model.TipScreen;
using MinoDor.Model.TrialScreen;
using MinoDor.View.Controls.LicenseNotification;
using MinoDor.View.Controls.LicenseScreen;
using MinoDor.View.Controls.TipScreen;
using MinoDor.View.Controls.TrialScreen;
using MinoDor.ViewModel.Commands;
using MinoDor.ViewModel.ViewModels;
using LordaNia.Model;
using LordaNia;
using AbLog.Commons.Enumerations;
using AbLog.Commons.Interfaces;
using AbLog;
using AbNotification.Interface;
using AbNotification;
using PrinoTia.Model.Enums;
using PrinoTia;
using AbTelemetry;
using AbUpdate;
using AbUpdate.Model.Interfaces;
using AbUpdate.Model.Remote;
using AbUpdate.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.Net;
using PritaNix.Controls.Dialogs.AbMessageBox;
using PritaNix.Controls.Dialogs.AbMessageBox.Enums;

namespace MinoDor
{
    /// <summary>
    /// Base class for the application object. The constructor hooks Startup, Exit and the Windows
    /// session-ending event, so a subclass needs no wiring of its own. Nearly every step is a
    /// protected virtual method that can be replaced one at a time.
    /// </summary>
    public abstract class AbstractApplication : Application
    {
        /// <summary>
        /// Switches are matched with string ==, so a match is exact and case-sensitive. For example
        /// "-Silent" does not set SilentMode, and "-silent=1" sets nothing. A switch counts
        /// wherever it appears among the process arguments.
        /// </summary>
        public static readonly string InstallParameter = "-install";
        public static readonly string SilentParameter = "-silent";
        public static readonly string MinimizedParameter = "-minimized";
        public static readonly string AutorunParameter = "-autorun";
        public static readonly string UninstallParameter = "-uninstall";
        public static readonly string TestParameter = "-test";
        public static readonly string TestLicenseExpiresParameter = "-testLicenseExpires";
        public static readonly string TestLicenseExpiredParameter = "-testLicenseExpired";
        public static readonly string TestLicenseOverFirstTimeParameter = "-testLicenseOverFirstTime";
        public static readonly string TestTrial15Parameter = "-testTrial15";
        public static readonly string TestTrialOverParameter = "-testTrialOver";
        public static readonly string TestTrialOverFirstTimeParameter = "-testTrialOverFirstTime";
        public static readonly string BugReporterParameter = "-bugreporter";
        public static readonly string TestRegistrationParameter = "-testRegistration";
        public static readonly string InfoParameter = "-info";
        public static readonly string DebugParameter = "-debug";

        /// <summary>
        /// Set once by EvaluateCommandLineParameters, except IsShuttingDownFromSingleInstance,
        /// which startup sets when the single-instance registration fails. Being static, they are
        /// readable without a reference to the application instance.
        /// </summary>
        public static bool InstallMode { get; protected set; }
        public static bool UninstallMode { get; protected set; }
        public static bool SilentMode { get; protected set; }
        public static bool MinimizedMode { get; protected set; }
        public static bool AutorunMode { get; protected set; }
        public static bool TestMode { get; protected set; }
        public static bool TestLicenseExpiresMode { get; protected set; }
        public static bool TestLicenseExpiredMode { get; protected set; }
        public static bool TestLicenseOverFirstTimeMode { get; protected set; }
        public static bool TestTrial15Mode { get; protected set; }
        public static bool TestTrialOverMode { get; protected set; }
        public static bool TestTrialOverFirstTimeMode { get; protected set; }
        public static bool BugReporterMode { get; protected set; }
        public static bool TestRegistrationMode { get; protected set; }
        public static bool InfoMode { get; protected set; }
        public static bool IsShuttingDownFromSingleInstance { get; protected set; } = false;
        /// <summary>
        /// Log stays null until InitializeLogger runs. That is why nearly every call in this class
        /// uses Log?., including calls made from handlers that can fire before or after the logger
        /// exists.
        /// </summary>
        public static IAbLog Log { get; protected set; }
        public static Language Language { get; protected set; }
        public static AppInformation AppInformation { get; protected set; }
        public static ISettings Settings { get; protected set; }
        public static NotificationManager NotificationManager { get; protected set; }
        public static SettingsExportImportConfiguration SettingsExportImportConfiguration { get; protected set; }

        /// <summary>
        /// Category string for every application lifecycle event sent to AbTelemetryFacade
        /// (install, uninstall, start, shutdown).
        /// </summary>
        private static readonly string TelemetryCategory = "application";

        /// <summary>
        /// Created only when a splash is enabled and the app is not minimized. HideSplashScreen
        /// tolerates the null left in every other case.
        /// </summary>
        private SplashScreen _splashScreen;
        /// <summary>
        /// Set by SystemEvents_SessionEnding so that OnExit, which may run afterwards, does not
        /// track the stop a second time or run CleanUp again.
        /// </summary>
        protected bool _sessionEnded = false;

        protected AbstractApplication()
        {
            // SessionEnding is a static Windows event rather than an Application event. It is what
            // lets tracking and settings saving run when the user logs off or Windows shuts down.
            Startup += AbstractApplication_Startup;
            Exit += OnExit;
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        /// <summary>
        /// Called at the start of startup to fill the static AppInformation, and again by
        /// GetAppInformation.
        /// </summary>
        protected abstract AppInformation CreateAppInformation();

        /// <summary>
        /// Must not return null: ShowMainWindow throws ApplicationException in that case.
        /// </summary>
        protected abstract Window CreateMainWindow();

        /// <summary>
        /// Runs after the splash is shown and the settings export is prepared, and before the main
        /// window is created. App-specific services are therefore ready when CreateMainWindow runs.
        /// </summary>
        protected abstract void AppInitialization();

        /// <summary>
        /// Startup order matters. AppInformation must exist before the single-instance check and
        /// the logger. Settings come before language, because the language code is read from them.
        /// Language comes before telemetry, because telemetry takes its culture. Command-line modes
        /// are evaluated before any tracking or UI. A false result from registration or the Lanvenex
        /// check ends the process with exit code 1.
        /// </summary>
        protected virtual async void AbstractApplication_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // The debug switch is read here, well before the other switches, because
                // OnDebugMode sets AppInformation.DebugMode, and InitializeLogger uses that flag
                // to choose the DEBUG level.
                AppInformation = CreateAppInformation();
                EvaluateDebugCommandLineParameter();

                // A false result sets the flag first. Shutdown then raises Exit, and OnExit and
                // MainWindow_Closing check this flag and skip tracking, cleanup and the tip screen
                // for the instance that is going away.
                if (!InitializeSingleInstance())
                {
                    IsShuttingDownFromSingleInstance = true;
                    Shutdown();
                    return;
                }
                InitializeLogger(AppInformation);
            }
            catch (Exception ex)
            {
                // Any failure in this block, whether in the app's CreateAppInformation, the
                // single-instance registration or the logger, ends the process at once. There is
                // no log to write to yet.
                Environment.FailFast("Error initializing logger", ex);
            }

            try
            {
                InitializeBugReporter();
            }
            catch (Exception ex)
            {
                // A bug reporter failure is logged but does not stop startup; the app simply runs
                // without that exception handling.
                Log?.Error("Error while initializing BugReporter", ex);
            }

            // Runs before settings, telemetry, pricing, registration and update are set up, so the
            // protocol setting is already in place for any connection they open.
            HandleTlsVersionForWindows7();

            Settings = InitializeSettings(AppInformation);

            // The pending import is applied before the language is created. The language code is
            // read from Settings, so it comes from the imported file when the import works.
            if (IsSettingsExportImportEnabled && Settings.ReplaceSettingsOnRestart)
            {
                ReplaceSettingsWithImport<BaseSettings>();
            }

            Log?.Info("Settings initialized");

            InitializeLanguage(Settings.Language, Log);

            // The failure flag is set by ReplaceSettingsWithImport. The message can only be shown
            // now, once Language exists to translate its text.
            if (_settingsImportFailed)
                PritaNix.Controls.Dialogs.AbMessageBox.AbMessageBox.Show(Language.GetTranslation("MinoDor.SettingsImportExport.Import.Error.LoadOldSetting"), Language.GetTranslation("MinoDor.SettingsImportExport.Import.Error"), MessageBoxButton.OK, AbMessageBoxImage.Error);

            InitializeTelemetry(AppInformation, Language?.SelectedLanguage, Log);

            InitializePriceService();

            InitializeNotificationManager();

            // A false result means a mode has taken over: install, uninstall, bug reporter test,
            // license test or test registration. Install and uninstall have already called
            // Shutdown, and none of these modes tracks a start event.
            if (!EvaluateCommandLineParameters())
                return;

            // Recorded before the silent-mode exit below, so a silent run still counts as a start.
            OnTrackStart(AutorunMode);
            
            // WPF's default would end the application when its last window closes. With this
            // setting, the registration dialogs and the splash can open and close without ending
            // the process. ShowMainWindow later switches to OnMainWindowClose.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            Log?.Info("CommandLine parameters evaluated!");
            // Silent mode ends after tracking. No registration check, no windows and no update
            // check run.
            if (SilentMode)
            {
                Log?.Info("Started in SilentMode.");
                Shutdown();
                return;
            }

            // Startup resumes here only after registration finishes. A false result, like a failed
            // LanvenexRegistration check, ends the process with exit code 1.
            if (await CheckRegistration(AppInformation))
            {
                Log?.Info("Registration checked");
                CallAnalytics();
                if (CheckLanvenexRegistration(AppInformation))
                {
                    Log?.Info("CheckLanvenexRegistration called");
                    // The splash stays visible through AppInitialization and main-window creation.
                    // It is closed only after license information has been handled, and before the
                    // update check.
                    ShowSplashScreen();
                    PrepareSettingsExport();
                    AppInitialization();
                    Log?.Info("App initialized");
                    ShowMainWindow();
                    // Runs after ShowMainWindow, so a license dialog can be owned by the main
                    // window and centred on it.
                    ShowLicenseInformation();
                    HideSplashScreen();
                    CheckForUpdate();
                }
                else
                {
                    Shutdown(1);
                }
            }
            else
            {
                Shutdown(1);
            }
        }

        /// <summary>
        /// Only on Windows 7 does this make TLS 1.2 the process-wide protocol for
        /// ServicePointManager-based connections; other versions keep their defaults. A failure
        /// only logs a warning.
        /// </summary>
        protected virtual void HandleTlsVersionForWindows7()
        {
            if (WindowsVersionHelper.Version == WindowsVersion.Windows7)
            {
                try
                {
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                catch (Exception ex)
                {
                    Log?.Warn("Error while applying network fix", ex);
                }
            }
        }

        protected virtual void CheckForUpdate()
        {
            // Nothing is contacted when the user has turned automatic updates off in settings.
            if (!Settings.IsAutomaticUpdateEnabled)
                return;

            Log?.Info("Checked for update");

            // A new manager is built for each check, pointed at the update host and token from
            // AbUpdateFacade and at this app's download directory.
            IAbUpdateManager abUpdateManager = new AbUpdateManager(Log, new RemoteUpdateService(Log, new RemoteUpdateEndpoint(AppInformation, Log, AbUpdateFacade.RemoteUpdateHost, AbUpdateFacade.UpdateToken)), AbUpdateFacade.GetDownloadDirectory(AppInformation));
            bool isDebug = false;

            // The continuation sorts the result. A faulted task or a null result stops without
            // action. For a silent update the package is retrieved, and otherwise the
            // manual-update message is shown.
            abUpdateManager.CheckForUpdateAsync(AppInformation, Language.SelectedLanguage.CultureInfo, isDebug).ContinueWith(result =>
            {
                if (result.Exception != null)
                {
                    Log?.Error("");
                    return;
                }
                else if (result.Result == null)
                {
                    Log?.Error("");
                    return;
                }

                if (result.Result.IsUpdateAvailable)
                {
                    if (result.Result.UpdateType == AbUpdate.Model.Models.UpdateType.SilentUpdate)
                    {
                        abUpdateManager.RetrieveUpdateAsync(AppInformation, Language.SelectedLanguage.CultureInfo, isDebug,
                            e =>
                            {
                                // Of all the progress states, only UpdateDownloaded acts: it shows
                                // the update message with the original check result. Every other
                                // state is passed over.
                                switch (e.UpdateDownloadState)
                                {
                                    case AbUpdate.Model.Enums.UpdateDownloadState.UpdateStarted:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.ContentDownloading:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.ContentDownloaded:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.InstallationStarted:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.InstallationProgress:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.InstallationCompleted:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.InstallationFailed:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.DownloadCancelled:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.UpdateChecking:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.UpdateMigrated:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.UpdateFailed:
                                        break;
                                    case AbUpdate.Model.Enums.UpdateDownloadState.UpdateDownloaded:
                                        UpdateDownloaded(result.Result);
                                        break;
                                }
                            });
                    }
                    else
                    {
                        ManualUpdateAvailable(result.Result);
                    }
                }
            });
        }

        protected virtual void UpdateDownloaded(AbUpdate.Model.Models.UpdateCheckResult result)
        {
            if (result != null)
            {
                // The version is formatted invariantly with two decimals. For example 1.5 becomes
                // "1.50" and 2.125 becomes "2.13", whatever the user's culture.
                MinoDor.Helper.UpdateMessageHelper.ShowUpdateAvailable(AppInformation.Title, FormattableString.Invariant($"{result.UpdateVersion:0.00}"), Log);
            }
        }

        protected virtual void ManualUpdateAvailable(AbUpdate.Model.Models.UpdateCheckResult result)
        {
            // Gives the user the update URI to open themselves, because a manual update is not
            // downloaded here.
            MinoDor.Helper.UpdateMessageHelper.ShowManualUpdateAvailable(AppInformation.Title, result.UpdateUri.ToString(), FormattableString.Invariant($"{result.UpdateVersion:0.00}"), Log);
        }

        protected virtual void CallAnalytics()
        {
            // B2B apps, and users with no registered email, are never sent to analytics.
            if (AppInformation.Purpose == Purpose.B2B)
                return;

            string email = PrinoTia.PrinoTiaFacade.GetUserEmail();
            if (string.IsNullOrEmpty(email))
                return;

            try
            {
                AbAnalyticsFacade.Compose(AppInformation, email, PrinoTia.PrinoTiaFacade.GetUserId(), Language, Log);
                // TrackPromoTag runs through TaskHelper, so its asynchronous failures are logged.
                // The surrounding catch only covers failures thrown synchronously by Compose or by
                // starting the call.
                TaskHelper.RunAsyncMethodAndLogErrors(AbAnalyticsFacade.TrackPromoTag, Log);

                Log?.Info("Analytics called");
            }
            catch (Exception ex)
            {
                Log?.Error("Error while calling Analytics", ex);
            }
        }

        protected virtual void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Hooked to the main window's Loaded event, so stored bounds are applied before the
            // window is first seen at its default place.
            RestoreWindowSizeAndPosition(sender as Window);
        }

        protected virtual void StoreWindowSizeAndPosition(Window window)
        {
            if (window == null || Settings == null || AppInformation == null)
                return;

            // A minimized or hidden window leaves the previously stored bounds untouched, so the
            // next start restores the last usable placement.
            if (window.WindowState == WindowState.Minimized || window.Visibility != Visibility.Visible)
                return;

            // The maximized flag is stored separately from the bounds, and restore applies it
            // last.
            Settings.IsMainWindowMaximized = window.WindowState == WindowState.Maximized;
            Settings.MainWindowLeft = window.Left;
            Settings.MainWindowTop = window.Top;
            Settings.MainWindowHeight = window.Height;
            Settings.MainWindowWidth = window.Width;
        }

        protected virtual void RestoreWindowSizeAndPosition(Window window)
        {
            if (window == null || Settings == null)
                return;

            // All four values must have been stored; a first run with any of them missing keeps
            // the window's own default placement.
            if (Settings.MainWindowLeft == null || Settings.MainWindowTop == null || Settings.MainWindowWidth == null || Settings.MainWindowHeight == null)
                return;

            double left = Settings.MainWindowLeft.Value;
            double top = Settings.MainWindowTop.Value;
            double width = Settings.MainWindowWidth.Value;
            double height = Settings.MainWindowHeight.Value;

            // The centre point picks the monitor. For example left 100 and width 800 give centerX
            // 500. A window that straddles two screens thus goes to the screen that holds its
            // middle.
            double centerX = left + width / 2;
            double centerY = top + height / 2;

            List<Monitor> monitors = MonitorHelper.GetAllMonitors();

            Monitor monitorWithWindow = MonitorHelper.GetMonitorFromPoint(monitors, centerX, centerY);
            // No monitor contains the centre, for example after the screen it was on was
            // disconnected. The window is then centred on the primary monitor at its stored size.
            // If there is no primary monitor or no centred rect, the window stays where WPF put
            // it.
            if (monitorWithWindow == null)
            {
                Monitor primaryMonitor = monitors.Find(p => p.IsPrimary);
                if (primaryMonitor != null)
                {
                    Rect? newLocation = MonitorHelper.GetCenteredAppRectInMonitor(primaryMonitor, width, height);
                    if (newLocation != null)
                    {
                        window.Left = newLocation.Value.Left;
                        window.Top = newLocation.Value.Top;
                        window.Width = newLocation.Value.Width;
                        window.Height = newLocation.Value.Height;
                    }
                }
            }
            else
            {
                var windowLocation = new Rect(left, top, width, height);
                // The stored rect is kept only if it fits entirely inside that monitor. Otherwise
                // it is re-centred there, so no edge is left off-screen, for example after a
                // resolution change.
                if (MonitorHelper.IsRectangleCompletelyInMonitor(monitorWithWindow, windowLocation))
                {
                    window.Left = left;
                    window.Top = top;
                    window.Width = width;
                    window.Height = height;
                }
                else
                {
                    Rect? newLocation = MonitorHelper.GetCenteredAppRectInMonitor(monitorWithWindow, width, height);
                    if (newLocation != null)
                    {
                        window.Left = newLocation.Value.Left;
                        window.Top = newLocation.Value.Top;
                        window.Width = newLocation.Value.Width;
                        window.Height = newLocation.Value.Height;
                    }
                }
            }

            if (Settings.IsMainWindowMaximized)
            {
                // Applied after the bounds, so un-maximizing returns the window to the stored or
                // re-centred rect.
                window.WindowState = WindowState.Maximized;
            }
        }

        protected virtual void MainWindow_Rendered(object sender, EventArgs e)
        {
            // Hooked to ContentRendered, so the trial dialog opens over a main window that is
            // already drawn.
            ShowTrialScreen();
        }

        protected virtual void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            _sessionEnded = true;
            // The session end is never blocked. Tracking and cleanup run here because the process
            // may be ended before Exit is raised.
            e.Cancel = false;

            try
            {
                // The shutdown event is only stored locally during a session end, because
                // OnTrackStop skips the send when systemShutdown is true.
                OnTrackStop(systemShutdown: true);
            }
            catch (Exception ex)
            {
                Log?.Error(ex);
            }
            finally
            {
                CleanUp();
            }
        }

        protected virtual void OnExit(object sender, ExitEventArgs e)
        {
            // Skipped after a session end, where SessionEnding already did this work, and for a
            // second instance closed by the single-instance check, which never started tracking or
            // loaded settings.
            if (_sessionEnded || IsShuttingDownFromSingleInstance)
                return;

            try
            {
                OnTrackStop(false);
            }
            catch (Exception ex)
            {
                Log?.Error(ex);
            }
            finally
            {
                CleanUp();
            }
        }

        protected virtual void CleanUp()
        {
            try
            {
                if (Settings != null)
                {
                    // Writes the running version into settings before saving. Under -test that is
                    // the value set by OnTestMode.
                    Settings.Version = AppInformation.Version;
                    Settings.Save();
                }
            }
            catch (Exception ex)
            {
                Log?.Error(ex);
            }
            finally
            {
                // The logger is shut down last, in finally, so an error from saving settings is
                // still logged first.
                Log?.Shutdown();
            }
        }

        protected virtual void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A second instance that is closing skips both saving its window bounds and the tip
            // screen.
            if (IsShuttingDownFromSingleInstance)
                return;

            // Bounds are stored before the modal tip screen opens, while the window still has its
            // final size and position.
            StoreWindowSizeAndPosition(sender as Window);

            if (AppInformation.Features.TipScreen)
            {
                ShowTipScreen();
            }
        }

        protected virtual bool IsSettingsExportImportEnabled => false;

        /// <summary>
        /// Rule passed into SettingsExportImportConfiguration; by default it is SameMajor.
        /// </summary>
        protected virtual VersionCompatibility SettingsImportVersionCompatibility => VersionCompatibility.SameMajor;

        protected virtual void PrepareSettingsExport()
        {
            try
            {
                if (IsSettingsExportImportEnabled)
                {
                    // Both lists come from overridable methods. By default folders is null and
                    // files holds only Settings.json.
                    Dictionary<string, List<string>> folders = ProvideFoldersForSettingsExport();
                    List<string> files = ProvideFilesForSettingsExport();
                    SettingsExportImportConfiguration = new SettingsExportImportConfiguration(SettingsImportVersionCompatibility, folders, files);
                }
            }
            catch (Exception ex)
            {
                Log?.Error("Error while preparing settings export", ex);
            }
        }

        protected virtual void ReplaceSettingsWithImport<T>() where T : BaseSettings
        {
            Log?.Info("Replacing settings with import");
            string appLocalAppDataPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation);

            try
            {
                // Files placed under SettingsImport in the app's local data folder are copied over
                // the live settings. The settings are then loaded again as T and the import
                // leftovers are removed.
                string importFolder = Path.Combine(appLocalAppDataPath, "SettingsImport");

                SettingsExportImportHelper.ReplaceSettings(importFolder, appLocalAppDataPath);

                Log?.Info("Loading imported settings");
                Settings = BaseSettings.Load<T>(ApplicationPathHelper.GetApplicationJsonSettingsPath(AppInformation));

                Log?.Info("Cleaning up after settings import");
                SettingsExportImportHelper.CleanUpAfterImport(appLocalAppDataPath);
            }
            catch (Exception ex)
            {
                Log?.Error("Error while importing new settings", ex);

                // When the import fails, the previous settings are restored from
                // SettingsBackup.zip. ReplaceSettingsOnRestart is cleared and saved so the next
                // start does not try the failed import again. If extraction also fails, Settings
                // stays as InitializeSettings loaded it.
                string zipFile = Path.Combine(appLocalAppDataPath, "SettingsBackup.zip");

                bool isExtracted = SettingsExportImportHelper.ExtractZipFile(Log, AppInformation, zipFile, appLocalAppDataPath);
                if (isExtracted)
                {
                    Settings = BaseSettings.Load<T>(ApplicationPathHelper.GetApplicationJsonSettingsPath(AppInformation));

                    Settings.ReplaceSettingsOnRestart = false;
                    Settings.Save();
                }
                else
                {
                    Log?.Error("Error while restoring settings backup after import failed");
                }

                // Shown once the language exists (AbstractApplication_Startup).
                _settingsImportFailed = true;
            }
        }

        /// <summary>
        /// Set only by a failed import, and read once in startup after the language exists.
        /// </summary>
        private bool _settingsImportFailed;

        /// <summary>
        /// Default export content is only Settings.json. Subclasses can add more files, or folders
        /// through ProvideFoldersForSettingsExport.
        /// </summary>
        protected virtual List<string> ProvideFilesForSettingsExport()
        {
            return new List<string>() { "Settings.json" };
        }

        protected virtual Dictionary<string, List<string>> ProvideFoldersForSettingsExport()
        {
            return null;
        }

        protected virtual bool IsSplashScreenEnabled => false;

        /// <summary>
        /// A null or empty path makes ShowSplashScreen fall back to
        /// /Resources/Images/SplashScreen.png in the entry assembly.
        /// </summary>
        protected virtual string GetSplashScreenResourcePath()
        {
            return null;
        }

        protected virtual TipScreenParameter GetTipScreenParameter()
        {
            var parameter = new TipScreenParameter()
            {
                AppInformation = AppInformation,
                Language = Language
            };
            return parameter;
        }

        /// <summary>
        /// The test switches override the real value in this order: -testTrial15 shows at most 15
        /// (a lower real count stays), then either trial-over switch sets 0. The first-time variant also clears IsExpired so the
        /// first-time trial-over screen is shown.
        /// </summary>
        protected virtual TrialScreenParameter GetTrialScreenParameter()
        {
            // The full trial length, also used as the fallback when PrinoTia throws a
            // NullReferenceException. A failed lookup therefore shows 30 days left rather than an
            // expired trial.
            int maxDays = 30;
            var parameter = new TrialScreenParameter()
            {
                AppInformation = AppInformation,
                Language = Language,
                MaxDays = maxDays,
            };
            try
            {
                // A worked case: with a real value of 20, -testTrial15 lowers it to 15 and the
                // trial-over switches then force 0. With a real value of 5, -testTrial15 leaves it
                // at 5.
                parameter.DaysLeft = PrinoTia.PrinoTiaFacade.TrialDaysLeft(maxDays);
            }
            catch (NullReferenceException ex)
            {
                Log?.Error(ex);
                parameter.DaysLeft = maxDays;
            }

            if (TestTrial15Mode)
            {
                parameter.DaysLeft = Math.Min(parameter.DaysLeft, 15);
            }

            if (TestTrialOverMode || TestTrialOverFirstTimeMode)
            {
                parameter.DaysLeft = 0;
            }

            if (TestTrialOverFirstTimeMode)
            {
                // Clearing IsExpired here, before ShowTrialScreen builds its window, is what makes
                // the first-time flag true even on a machine that expired earlier.
                Settings.IsExpired = false;
            }

            return parameter;
        }

        protected virtual LicenseScreenParameter GetLicenseScreenParameter()
        {
            var parameter = new LicenseScreenParameter()
            {
                AppInformation = AppInformation,
                Language = Language
            };
            try
            {
                // int.MaxValue from here means a license that never expires, and
                // ShowLicenseInformation returns without showing anything.
                parameter.DaysLeft = PrinoTiaFacade.GetDaysUntilLicenseExpires();
            }
            catch (NullReferenceException ex)
            {
                Log?.Error("Error while retrieving license days left", ex);
                // A failed lookup counts as expired. The trace: DaysLeft 0 leads
                // ShowLicenseInformation to open the license dialog and then shut down with exit
                // code 1.
                parameter.DaysLeft = 0;
            }

            if (TestLicenseExpiresMode)
            {
                // 6 falls in the seven-days-or-less band, so the reminder is shown.
                // -testLicenseExpired is checked afterwards, so with both switches 0 wins.
                parameter.DaysLeft = 6;
            }

            if (TestLicenseExpiredMode)
            {
                parameter.DaysLeft = 0;
            }

            return parameter;
        }

        protected virtual void OnTrackInstall()
        {
            // With forceSend false the install event may only be queued rather than sent at once.
            AbTelemetryFacade.SendOrAddEventTelemetry(TelemetryCategory, "install", forceSend: false);
        }

        protected virtual void OnTrackUninstall()
        {
            // The event is added locally and then every stored entry is sent at once, since an
            // uninstalled app gets no later start to send them.
            AbTelemetryFacade.AddLocalEventTelemetry(TelemetryCategory, "uninstall");
            if (AbTelemetryFacade.GetTelemetryEntryCount() > 0)
            {
                AbTelemetryFacade.SendLocalTelemetry(true);
            }
        }

        protected virtual void OnTrackStart(bool autorun)
        {
            // Along with the new start event, any entries still in the local store are sent, which
            // can include a shutdown stored during an earlier session end.
            AbTelemetryFacade.AddLocalEventTelemetry(TelemetryCategory, "start", autorun);
            if (AbTelemetryFacade.GetTelemetryEntryCount() > 0)
            {
                AbTelemetryFacade.SendLocalTelemetry(true);
            }
        }

        protected virtual void OnTrackStop(bool systemShutdown)
        {
            // Install and uninstall runs are covered by their own events and never tracked a
            // start, so no stop is recorded for them.
            if (InstallMode || UninstallMode)
                return;

            AbTelemetryFacade.AddLocalEventTelemetry(TelemetryCategory, "shutdown", systemShutdown);
            // During a session end the event is only stored; a normal exit sends the stored
            // entries straight away.
            if (!systemShutdown && AbTelemetryFacade.GetTelemetryEntryCount() > 0)
            {
                AbTelemetryFacade.SendLocalTelemetry(true);
            }
        }

        protected virtual void OnInstallMode()
        {
        }

        protected virtual void OnUninstallMode()
        {
        }

        protected virtual void OnSilentMode()
        {
        }

        protected virtual void OnMinimizedMode()
        {
        }

        protected virtual void OnDebugMode()
        {
            // Runs before the logger and the bug reporter exist. Both read DebugMode to choose
            // their behaviour.
            AppInformation.DebugMode = true;
        }

        protected virtual void OnTestMode()
        {
            // Overwrites the version held in AppInformation for this run. Every later reader sees
            // it, including CleanUp, which stores it in Settings.Version.
            AppInformation.Version = 0.0001;
        }

        protected virtual void OnInfoMode()
        {
            // A blocking standard MessageBox. Startup continues only after the user closes it.
            MessageBox.Show("PromoTag: " + AppInformation.PromoTag);
        }

        protected virtual void OnBugReporterMode()
        {
            try
            {
                // The exception is thrown and caught so it carries a real stack trace when it goes
                // through the normal HandleException path.
                throw new ApplicationException("This is a bug reporter test!");
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        /// <summary>
        /// Forces a B2C lite registration under a test company name and deletes that company's data
        /// after registration. The caller shuts the application down once it has finished.
        /// </summary>
        protected virtual async Task OnTestRegistrationMode()
        {
            // These overrides change the shared static AppInformation, so they affect every later
            // reader for the rest of the process.
            AppInformation.Features.LiteRegistration = true;
            AppInformation.Purpose = Purpose.B2C;
            AppInformation.CompanyName = "Obrotia-Test";

            PrinoTiaFacade.Compose(AppInformation, Language.SelectedLanguage.CultureInfo, Log, default(PrinoTiaTypeEnum), Language);
            await PrinoTiaFacade.StartRegistration();

            string dir = ApplicationPathHelper.GetCompanyLocalAppDataPath(AppInformation.CompanyName);
            if (Directory.Exists(dir))
            {
                // The test company's local data folder is removed after registration, so each test
                // run starts with nothing stored.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Used by the three license test switches. PrinoTia is composed in License mode for the
        /// test company, then that company's local data folder is deleted before license
        /// information is shown. The switches set in GetLicenseScreenParameter then decide the days
        /// shown.
        /// </summary>
        private void OnTestLicenseMode()
        {
            AppInformation.Features.UseLicense = true;
            AppInformation.CompanyName = "Obrotia-Test";
            PrinoTiaFacade.Compose(AppInformation, Language.SelectedLanguage.CultureInfo, Log, PrinoTiaTypeEnum.License, Language);

            string dir = ApplicationPathHelper.GetCompanyLocalAppDataPath(AppInformation.CompanyName);
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }

            // Without a main window at this point, the license dialog opens centred on the screen.
            // For the expired switch, OnLicenseExpired then ends the process with exit code 1.
            ShowLicenseInformation();
        }

        protected virtual bool InitializeSingleInstance()
        {
            // The name is built from a fixed prefix plus AppInformation.AppName, so each app gets
            // its own single-instance slot. The ShowApplicationCommand is handed to SingleInstance
            // along with it.
            return SingleInstance.Register("Obrotia." + AppInformation.AppName, new ShowApplicationCommand(), true);
        }

        protected virtual void EvaluateDebugCommandLineParameter()
        {
            if (Environment.GetCommandLineArgs().Any(arg => arg == DebugParameter))
            {
                OnDebugMode();
            }
        }

        protected virtual bool EvaluateCommandLineParameters()
        {
            // Every flag is recomputed from the full argument list; the if-chain below decides
            // which of them take effect.
            InstallMode = Environment.GetCommandLineArgs().Any(arg => arg == InstallParameter);
            UninstallMode = Environment.GetCommandLineArgs().Any(arg => arg == UninstallParameter);
            SilentMode = Environment.GetCommandLineArgs().Any(arg => arg == SilentParameter);
            MinimizedMode = Environment.GetCommandLineArgs().Any(arg => arg == MinimizedParameter);
            TestLicenseExpiresMode = Environment.GetCommandLineArgs().Any(arg => arg == TestLicenseExpiresParameter);
            TestLicenseExpiredMode = Environment.GetCommandLineArgs().Any(arg => arg == TestLicenseExpiredParameter);
            TestLicenseOverFirstTimeMode = Environment.GetCommandLineArgs().Any(arg => arg == TestLicenseOverFirstTimeParameter);
            TestMode = Environment.GetCommandLineArgs().Any(arg => arg == TestParameter);
            TestTrial15Mode = Environment.GetCommandLineArgs().Any(arg => arg == TestTrial15Parameter);
            TestTrialOverMode = Environment.GetCommandLineArgs().Any(arg => arg == TestTrialOverParameter);
            TestTrialOverFirstTimeMode = Environment.GetCommandLineArgs().Any(arg => arg == TestTrialOverFirstTimeParameter);
            BugReporterMode = Environment.GetCommandLineArgs().Any(arg => arg == BugReporterParameter);
            TestRegistrationMode = Environment.GetCommandLineArgs().Any(arg => arg == TestRegistrationParameter);
            InfoMode = Environment.GetCommandLineArgs().Any(arg => arg == InfoParameter);
            AutorunMode = Environment.GetCommandLineArgs().Any(arg => arg == AutorunParameter);

            // Precedence is install, then uninstall, then the bug reporter test, then the license
            // tests, then the rest. For example "-install -silent" runs only the install path.
            if (InstallMode)
            {
                OnTrackInstall();
                ProvideAccessToControlledFolder();
                OnInstallMode();
                // Install and uninstall end the app after their hooks. The bug reporter and
                // license test branches return false without calling Shutdown.
                Current.Shutdown();
                return false;
            }
            else if (UninstallMode)
            {
                OnTrackUninstall();
                OnUninstallMode();
                Current.Shutdown();
                return false;
            }
            else if (BugReporterMode)
            {
                OnBugReporterMode();
                return false;
            }
            else if (TestLicenseExpiresMode || TestLicenseExpiredMode || TestLicenseOverFirstTimeMode)
            {
                OnTestLicenseMode();
                return false;
            }
            else
            {
                if (TestTrial15Mode || TestTrialOverMode || TestTrialOverFirstTimeMode)
                {
                    // The trial test switches force the Expires feature, so ShowTrialScreen runs
                    // even for an app that has no trial.
                    AppInformation.Features.Expires = true;
                }

                if (TestRegistrationMode)
                {
                    // The application ends once the test registration has finished.
                    OnTestRegistrationMode().ContinueWith(t => Current?.Dispatcher.Invoke(() => Current.Shutdown()));
                    return false;
                }
                else
                {
                    // These hooks are not exclusive: Info, Test, Silent and Minimized can all run
                    // in the same start, in this order.
                    if (InfoMode)
                    {
                        OnInfoMode();
                    }
                    if (TestMode)
                    {
                        OnTestMode();
                    }
                    if (SilentMode)
                    {
                        OnSilentMode();
                    }
                    if (MinimizedMode)
                    {
                        OnMinimizedMode();
                    }

                    return true;
                }
            }
        }

        protected virtual void ShowSplashScreen()
        {
            if (IsSplashScreenEnabled && !MinimizedMode)
            {
                string resourcePath = GetSplashScreenResourcePath();
                if (string.IsNullOrEmpty(resourcePath))
                {
                    // The default image is loaded from /Resources/Images/SplashScreen.png in the
                    // entry assembly. An override path must also be a resource in that assembly.
                    _splashScreen = new SplashScreen(Assembly.GetEntryAssembly(), "/Resources/Images/SplashScreen.png");
                }
                else
                {
                    _splashScreen = new SplashScreen(Assembly.GetEntryAssembly(), resourcePath); 
                }
                
                // With autoClose false the splash stays up until HideSplashScreen closes it,
                // rather than closing when the first window loads.
                _splashScreen.Show(false);
            }

            Log?.Info("ShowSplashScreen called");
        }

        protected virtual void HideSplashScreen()
        {
            // TimeSpan.Zero removes the splash immediately, without a fade.
            _splashScreen?.Close(TimeSpan.Zero);
            Log?.Info("HideSplashScreen called");
        }

        protected virtual void ShowTipScreen()
        {
            TipScreenParameter parameter = GetTipScreenParameter();
            // An overridden GetTipScreenParameter that leaves AppInformation null still gets the
            // shared instance.
            parameter.AppInformation ??= AppInformation;

            var win = new TipScreenWindow(parameter, Log)
            {
                Owner = MainWindow,
                Title = AppInformation.Title
            };
            // Modal, and called from MainWindow_Closing, so the main window waits for the tip
            // screen before it finishes closing.
            win.ShowDialog();
        }

        protected virtual void OnTrialExpired()
        {
            Application.Current.Shutdown(exitCode: 1);
        }

        protected virtual void ShowTrialScreen()
        {
            if (AppInformation.Features.Expires)
            {
                TrialScreenParameter parameter = GetTrialScreenParameter();
                if (parameter == null)
                {
                    throw new NullReferenceException("AppInformation.Features.Expires is true and TrialScreenParameter is null");
                }

                if (parameter.DaysLeft <= 0)
                {
                    // The second argument is true for -testTrialOverFirstTime, or when the trial
                    // was not yet marked expired. It is false on later starts once IsExpired has
                    // been saved.
                    var win = new TrialOverScreenWindow(parameter, TestTrialOverFirstTimeMode || !Settings.IsExpired, Log)
                    {
                        Title = AppInformation.Title
                    };
                    if (MainWindow != null)
                    {
                        win.Owner = MainWindow;
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.ShowDialog();

                    // Saved after the dialog, so the next start shows the repeat version of the
                    // trial-over screen. A failed save is only logged, and the app shuts down
                    // either way.
                    Settings.IsExpired = true;

                    try
                    {
                        Settings.Save();
                    }
                    catch (Exception ex)
                    {
                        Log?.Error(ex);
                    }

                    OnTrialExpired();
                }
                else
                {
                    // A positive day count while IsExpired is still stored clears the flag, so a
                    // later expiry is treated as a first time again.
                    if (Settings.IsExpired)
                    {
                        try
                        {
                            Settings.IsExpired = false;
                            Settings.Save();
                        }
                        catch (ArgumentException ex)
                        {
                            Log?.Error(ex);
                        }
                    }

                    var win = new TrialRunningScreenWindow(parameter, Log)
                    {
                        Title = AppInformation.Title
                    };
                    if (MainWindow != null)
                    {
                        win.Owner = MainWindow;
                        win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.ShowDialog();
                }
            }
        }

        protected virtual void OnLicenseExpired()
        {
            Application.Current.Shutdown(exitCode: 1);
        }

        protected virtual void ShowLicenseInformation()
        {
            if (AppInformation.Features.UseLicense)
            {
                LicenseScreenParameter parameter = GetLicenseScreenParameter();
                if (parameter == null)
                {
                    throw new NullReferenceException("AppInformation.Features.UseLicense is true and LicenseScreenParameter is null");
                }

                //License does not expire
                if (parameter.DaysLeft == int.MaxValue)
                {
                    return;
                }

                if (parameter.DaysLeft <= 0)
                {
                    ShowLicenseScreenDialog(parameter);
                    OnLicenseExpired();
                }
                //show notification (only in silent or minimized mode) at 14 days before license expires or if 7 days or less left
                else if (parameter.DaysLeft == 14 || parameter.DaysLeft <= 7)
                {
                    if (MinimizedMode || SilentMode)
                    {
                        ShowLicenseNotification(parameter);
                    }
                    else
                    {
                        ShowLicenseScreenDialog(parameter);
                    }
                }
            }
        }

        protected virtual void ShowLicenseScreenDialog(LicenseScreenParameter parameter)
        {
            // The second argument is true for -testLicenseOverFirstTime, or while IsExpired is not
            // set in settings.
            var win = new LicenseScreenWindow(parameter, TestLicenseOverFirstTimeMode || !Settings.IsExpired, Log)
            {
                Title = AppInformation.Title
            };
            // When no main window was assigned, WPF makes the first window it creates the
            // Application's MainWindow, which can be this very dialog. A window cannot own itself,
            // so it is centred on the screen instead.
            if (MainWindow != null && MainWindow is not LicenseScreenWindow)
            {
                win.Owner = MainWindow;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            win.ShowDialog();
        }

        protected virtual void ShowLicenseNotification(LicenseScreenParameter parameter)
        {
            if (NotificationManager == null)
            {
                // NotificationManager is created in startup before the command-line modes are
                // evaluated, so this only fires if that step was overridden to leave it null.
                throw new NullReferenceException("AppInformation.Features.UseLicense is true and NotificationManager is null");
            }

            var viewModel = new LicenseNotificationViewModel(parameter);
            var notificationView = new LicenseNotificationView { DataContext = viewModel };  
            // The notification is added with no extra argument and at High priority.
            NotificationManager.AddNotification(notificationView, null, NotificationPriority.High);
        }

        protected virtual void ShowMainWindow()
        {
            Window win = CreateMainWindow();
            if (win == null) 
            {
                throw new ApplicationException("MainWindow is null");
            }
            Current.MainWindow = win;
            // Handlers are attached before Show, so Loaded and ContentRendered are not missed.
            win.Closing += MainWindow_Closing;
            win.Loaded += MainWindow_Loaded;
            win.ContentRendered += MainWindow_Rendered;
            // Set before Show, so the window never appears in its normal state when started with
            // -minimized.
            if (MinimizedMode)
            {
                Current.MainWindow.WindowState = WindowState.Minimized;
            }
            // From here on, closing the main window ends the application. That replaces the
            // explicit-shutdown mode used during registration.
            Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            win.Show();
            Log?.Info("MainWindow shown");
        }

        protected virtual void InitializeLogger(AppInformation appInformation)
        {
            // The two constructions differ only in the log level: DEBUG under -debug or an app
            // built in debug mode, INFO otherwise. Both write Log.txt with a 50 MB size limit.
            if (AppInformation.DebugMode)
            {
                Log = new AbLog.Log(appInformation, AbCoreInfo.VersionFormatted, logLevel: AbLogLevel.DEBUG, logFileDirectoryFullName: null, logFileName: "Log.txt", logFileMaxSizeInMegaByte: 50, logFileKeepNFiles: -1, logDeleteFilesOlderThanNDays: -1, libraryToUse: "Log4Net", useLogQueue: true, logCreationInfoForDebugging: true);
            }
            else
            {
                Log = new AbLog.Log(appInformation, AbCoreInfo.VersionFormatted, logLevel: AbLogLevel.INFO, logFileDirectoryFullName: null, logFileName: "Log.txt", logFileMaxSizeInMegaByte: 50, logFileKeepNFiles: -1, logDeleteFilesOlderThanNDays: -1, libraryToUse: "Log4Net", useLogQueue: true, logCreationInfoForDebugging: true);
            }
            Log?.Info("Logger initialized");
        }

        protected virtual void InitializeTelemetry(AppInformation appInformation, LanguageMeta language, IAbLog logger)
        {
            // language can be null, in which case telemetry gets a null CultureInfo.
            AbTelemetryFacade.Compose(appInformation, language?.CultureInfo, logger: logger);
            Log?.Info("Telemetry initialized");
        }

        protected virtual void InitializeBugReporter()
        {
            // The condition reduces to "not in debug mode, or no debugger attached". Those cases
            // get the default handler, which routes to HandleException and the bug report popup.
            // With debug mode and an attached debugger, only XamlDebugMode installs the debug
            // handler; otherwise no handler is set.
            if (AppInformation.DebugMode == false || (AppInformation.DebugMode && !Debugger.IsAttached))
            {
                AbBugReporterDefault.SetupExceptionHandling(Current, AbBugReporterDefault.GetDefaultExceptionHandler(HandleException));
                Log?.Info("BugReporter initialized");
            }
            else if(AppInformation.XamlDebugMode)
            {
                AbBugReporterDefault.SetupExceptionHandling(Current, new DebugExceptionHandler());
                Log?.Info("BugReporter initialized");
            }
        }

        protected virtual ISettings InitializeSettings(AppInformation appInformation)
        {
            string settingsPath = ApplicationPathHelper.GetApplicationJsonSettingsPath(appInformation);
            // Fresh settings bound to the settings path act as the fallback when no file exists,
            // when loading returns null or when loading throws.
            ISettings settings = new BaseSettings(settingsPath);
            try
            {
                if (File.Exists(settingsPath))
                {
                    ISettings loadedSettings = BaseSettings.Load(settingsPath);
                    settings = loadedSettings ?? settings;
                }
            }
            catch (Exception ex)
            {
                Log?.Error("Loading settings failed!", ex);

                // A settings file that cannot be read is backed up and the defaults are used. The
                // broken content is kept aside, not silently replaced on the next save.
                SettingsFileBackupHelper.BackupInvalidSettingsFile(Log, settingsPath);
            }

            return settings;
        }

        protected virtual LanguageMeta InitializeLanguage(string language = null, IAbLog logger = null)
        {
            // A null language code here, from settings without one, leaves the choice to
            // Language's own default handling.
            Language = new Language(defaultLanguageCode: language, logger: logger);
            Log?.Info("Language initialized");
            return Language.SelectedLanguage;
        }

        /// <summary>
        /// Apps without the Lanvenex feature always pass this check.
        /// </summary>
        protected virtual bool CheckLanvenexRegistration(AppInformation appInformation)
        {
            if (!AppInformation.Features.LanvenexRegistration)
            {
                return true;
            }

            // Reads the email from PrinoTiaFacade, so it relies on CheckRegistration having
            // composed the facade earlier in startup.
            string mail = PrinoTiaFacade.GetUserEmail();
            return LanvenexRegistration.CheckLanvenexRegistration(appInformation, mail, Log);
        }

        protected virtual void InitializePriceService()
        {
            RemotePricingService.InitializeService(Log);
        }

        protected virtual void InitializeNotificationManager()
        {
            // A new instance replaces any earlier one held in the static property.
            NotificationManager = new NotificationManager();
        }

        protected virtual async Task<bool> CheckRegistration(AppInformation appInformation)
        {
            // License takes precedence over optional registration. An app with neither composes
            // PrinoTia with the default PrinoTiaTypeEnum value.
            if (AppInformation.Features.UseLicense)
            {
                PrinoTiaFacade.Compose(appInformation, Language.SelectedLanguage.CultureInfo, Log, PrinoTiaTypeEnum.License, Language);
            }
            else if (AppInformation.Features.UseOptionalRegistration)
            {
                PrinoTiaFacade.Compose(appInformation, Language.SelectedLanguage.CultureInfo, Log, PrinoTiaTypeEnum.Optional, Language);
            }
            else
            {
                PrinoTiaFacade.Compose(appInformation, Language.SelectedLanguage.CultureInfo, Log, default(PrinoTiaTypeEnum), Language);
            }

            // The boolean result is the startup gate: false ends the app with exit code 1.
            return await PrinoTiaFacade.StartRegistrationBoolean();
        }

        protected virtual async void HandleException(Exception ex)
        {
            Log?.Error("UNHANDLED EXCEPTION: " + ex.ToString());
            // The flush completes before the report is built, so the buffered log items fetched
            // next include the error line just written.
            if (Log != null)
                await Log.Flush();

            // The report carries the buffered log, the PrinoTia user email and id, and the
            // selected language name. Each value is null if its source is missing.
            var report = AbBugReporter.BugReporter.CreateBugReport(AppInformation, ex,
                Log?.FetchBufferedLogItems(), PrinoTiaFacade.GetUserEmail(), PrinoTiaFacade.GetUserId(), Language?.SelectedLanguage?.LanguageName);

            await AbBugReporter.BugReporter.ShowBugReporterPopup(report, Log);
        }

        public AppInformation GetAppInformation()
        {
            // Calls the factory again rather than returning the static AppInformation. Changes
            // made during startup, such as the debug flag, the test version or test company
            // settings, appear here only if the factory returns that same object.
            return CreateAppInformation();
        }

        protected virtual bool IsAccessToControlledFolderEnabled => false;

        protected virtual void ProvideAccessToControlledFolder()
        {
            // Compares the enum's underlying values, so the check relies on WindowsVersion values
            // increasing with newer versions. It is reached only from install mode.
            if (IsAccessToControlledFolderEnabled && (int)WindowsVersionHelper.Version >= (int)WindowsVersion.Windows10)
            {
                try
                {
                    IList<string> executables = ListExecutableForControlledFolderAccess();
                    // An override returning null or an empty list only logs that the step was
                    // skipped; the registry service is never created.
                    if (executables != null && executables.Count > 0)
                    {
                        IControlledAccessService controlledAccessService = new RegistryService(Log);
                        controlledAccessService.AllowAccessToControlledFolders(executables);
                        Log?.Info("Access to controlled folder performed");
                    }
                    else
                    {
                        Log?.Info("Skipping access to controlled folder: No executables provided");
                    }
                }
                catch(Exception ex)
                {
                    Log?.Error("Error while allowing access to controlled folder", ex);
                }
            }
        }

        protected virtual IList<string> ListExecutableForControlledFolderAccess()
        {
            var executables = new List<string>();
            // By default only the running executable's own path is granted access.
            executables.Add(Path.Combine(Process.GetCurrentProcess().MainModule.FileName));
            return executables;
        }
    }
}
