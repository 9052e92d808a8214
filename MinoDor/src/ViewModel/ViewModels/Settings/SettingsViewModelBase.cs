/*
 * Shared base for settings screens: it exposes app and version details, a language switch, and
 * commands the view binds to for support links, update checks, system information collection and
 * settings export and import. The constructor stores the injected settings, logger and language,
 * subscribes to LanguageViewModel so a language change is written to Settings and saved, and
 * caches the localized download progress format. Most commands are created on first read and hand
 * their work to helper classes. Long work reports back only by setting bound text and flag
 * properties that raise change notifications. Import ends by calling the overridable
 * ProcessSettingsImportData and setting ReplaceSettingsOnRestart, so the imported data takes
 * effect after a restart.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using AbCommons;
using ByteSizeLib;
using AbCommons.Commands;
using AbCommons.Extensions.System.Threading.Tasks;
using AbCommons.Helper;
using AbCommons.Interfaces;
using AbCommons.Models;
using AbCommons.ViewModels;
using MinoDor.Helper;
using MinoDor.Model;
using MinoDor.Model.Enums;
using PritaNix.Controls.Dialogs.AbMessageBox;
using PritaNix.Controls.Dialogs.AbMessageBox.Enums;
using LordaNia;
using LordaNia.Interface;
using LordaNia.ViewModels;
using AbLog.Commons.Interfaces;
using AbUpdate.Model;
using AbUpdate.Model.Enums;
using AbUpdate.Model.Interfaces;
using AbUpdate.Model.Models;

namespace MinoDor.ViewModel.ViewModels.Settings;

/// <summary>
/// Derived settings view models supply the constructor arguments and override
/// ProcessSettingsImportData to apply an imported settings folder; CheckVersionCompatiblity can
/// also be overridden to change which exported versions are accepted.
/// </summary>
public abstract class SettingsViewModelBase : BaseViewModel
{
    /// <summary>
    /// Persisted through SaveSettings or directly by ImportSettings; in design-time mode this is a
    /// fresh BaseSettings instead of the injected one.
    /// </summary>
    protected readonly ISettings Settings;
    /// <summary>
    /// Not assigned at design time; log calls go through the null-conditional operator, so they are
    /// skipped then.
    /// </summary>
    protected readonly IAbLog Logger;
    /// <summary>
    /// Assigned in both the design-time and runtime paths, and used for the German or other choice
    /// of support links and for every export and import text.
    /// </summary>
    protected readonly ILanguage _language;
    /// <summary>
    /// May be null from the caller; at runtime the constructor then falls back to
    /// AbstractApplication.SettingsExportImportConfiguration, and whether it ends up null decides
    /// SettingsExportImportVisibility.
    /// </summary>
    protected readonly SettingsExportImportConfiguration _settingsExportImportConfiguration;

    private RelayCommand _openTranslatorCommand;
    private RelayCommand _collectSystemInformationCommand;
    private RelayCommand _contactSupportCommand;
    private RelayCommand _privacyPolicyCommand;
    private RelayCommand _termsOfServiceCommand;
    private RelayCommand _uninstallInformationCommand;
    private RelayCommand _openUpdateUriCommand;
    private RelayCommand _startProblemStepsRecorderCommand;
    private RelayCommand _exportSettingsCommand;
    private RelayCommand _importSettingsCommand;

    /// <summary>
    /// Created on the first update search and reused by every later search.
    /// </summary>
    private IAbUpdateManager _abUpdateManager;
    /// <summary>
    /// Set only when a check reports an update that is not an auto update; cleared at the start of
    /// each search and read by OpenUpdateUriCommand.
    /// </summary>
    private Uri _manualUpdateUri;
    /// <summary>
    /// Extra log file paths handed to SystemInfoHelper together with the system information;
    /// derived classes can add entries before a collection runs.
    /// </summary>
    protected List<String> AdditionalLogFiles = new();

    private string _collectSystemInformationInfo;

    /// <summary>
    /// Passed to ApplicationContactHelper.GetContactUrl along with AppInformation; not set at
    /// design time.
    /// </summary>
    protected String UserEmail;
    private ICommand _searchForUpdateCommand;

    private bool _updateIsAvailable;
    private string _updateDownloadText;
    private bool _redirectUpdateIsAvailable;
    /// <summary>
    /// Format filled with the downloaded and total byte sizes while an update downloads; loaded in
    /// the constructor and reloaded after a language change.
    /// </summary>
    private string _updateDownloadProgressText;
    /// <summary>
    /// True while a system information collection runs; CanCollectSystemInformation reads it to
    /// disable the command, and it is cleared only in the final continuation of the collection.
    /// </summary>
    private bool _collectSystemInformationOngoing = false;
    private string _settingsExportImportInfo;

    /// <summary>
    /// A placeholder with a version and company name at design time, otherwise the injected
    /// instance.
    /// </summary>
    public AppInformation AppInformation { get; }

    /// <summary>
    /// Null at design time or when no language is passed; changes to its CurrentLanguage are
    /// written to Settings.Language.
    /// </summary>
    public LanguageViewModel LanguageViewModel { get; }

    public bool UpdateIsAvailable
    {
        get { return _updateIsAvailable; }
        set { SetProperty(ref _updateIsAvailable, value); }
    }

    public bool RedirectUpdateIsAvailable
    {
        get { return _redirectUpdateIsAvailable; }
        set { SetProperty(ref _redirectUpdateIsAvailable, value); }
    }

    /// <summary>
    /// With a positive Year the year comes first and the version string follows in brackets; a Year
    /// of zero or less shows only the version string.
    /// </summary>
    public string Version
    {
        get
        {
            if (AppInformation.Year > 0)
                return $"{AppInformation.Year} ({AppInformation.VersionString})";
            return AppInformation.VersionString;
        }
    }

    public string AbCoreVersion
    {
        get { return AbCoreInfo.VersionFormatted; }
    }

    public string CompanyName
    {
        get { return AppInformation.CompanyName; }
    }

    public string UpdateDownloadText
    {
        get { return _updateDownloadText; }
        set { SetProperty(ref _updateDownloadText, value); }
    }

    public string BuildNumber
    {
        get { return AppInformation.BuildNumber; }
    }

    /// <summary>
    /// Collapses the build number row when AppInformation gives a null or empty build number.
    /// </summary>
    public Visibility BuildNumberVisibility
    {
        get
        {
            if (string.IsNullOrEmpty(BuildNumber))
                return Visibility.Collapsed;
            return Visibility.Visible;
        }
    }

    /// <summary>
    /// The file check runs on every read, so the link appears once the translator exists at the
    /// helper's path; Hidden keeps the layout space, unlike Collapsed.
    /// </summary>
    public Visibility TranslatorLinkVisibility
    {
        get { return File.Exists(ApplicationPathHelper.GetTranslatorPath()) ? Visibility.Visible : Visibility.Hidden; }
    }

    public Visibility SettingsExportImportVisibility
    {
        get { return _settingsExportImportConfiguration != null ? Visibility.Visible : Visibility.Collapsed; }
    }

    /// <summary>
    /// Reads false when Settings is null; the setter saves only on an actual change but raises
    /// PropertyChanged every time, also for an unchanged value.
    /// </summary>
    public Boolean IsAutomaticUpdateEnabled
    {
        get { return this.Settings?.IsAutomaticUpdateEnabled ?? false; }
        set
        {
            if (value != this.Settings.IsAutomaticUpdateEnabled)
            {
                this.Settings.IsAutomaticUpdateEnabled = value;
                SaveSettings();
            }

            InvokePropertyChanged(nameof(IsAutomaticUpdateEnabled));
        }
    }

    public string CollectSystemInformationInfo
    {
        get => _collectSystemInformationInfo;
        set => SetProperty(ref _collectSystemInformationInfo, value);
    }

    public string SettingsExportImportInfo
    {
        get => _settingsExportImportInfo;
        set => SetProperty(ref _settingsExportImportInfo, value);
    }

    /// <summary>
    /// The CanExecute delegate blocks a second collection while one runs; CollectSystemInformation
    /// calls CommandManager.InvalidateRequerySuggested at its end so bound controls ask again.
    /// </summary>
    public ICommand CollectSystemInformationCommand
    {
        get
        {
            if (_collectSystemInformationCommand == null)
            {
                _collectSystemInformationCommand = new RelayCommand(CollectSystemInformation, CanCollectSystemInformation);
            }

            return _collectSystemInformationCommand;
        }
    }

    private bool CanCollectSystemInformation(object o)
    {
        return !_collectSystemInformationOngoing;
    }

    public ICommand ContactSupportCommand
    {
        get
        {
            if (_contactSupportCommand == null)
                _contactSupportCommand = new RelayCommand(OpenContactWebsite);
            return _contactSupportCommand;
        }
    }

    public ICommand PrivacyPolicyCommand
    {
        get
        {
            if (_privacyPolicyCommand == null)
                _privacyPolicyCommand = new RelayCommand(OpenPrivacyPolicyWebsite);
            return _privacyPolicyCommand;
        }
    }

    public ICommand TermsOfServiceCommand
    {
        get
        {
            if (_termsOfServiceCommand == null)
                _termsOfServiceCommand = new RelayCommand(OpenTermsOfServiceWebsite);
            return _termsOfServiceCommand;
        }
    }

    public ICommand UninstallInformationCommand
    {
        get
        {
            if (_uninstallInformationCommand == null)
                _uninstallInformationCommand = new RelayCommand(OpenUninstallInformationWebsite);
            return _uninstallInformationCommand;
        }
    }

    public ICommand StartProblemStepsRecorderCommand
    {
        get
        {
            if (_startProblemStepsRecorderCommand == null)
                _startProblemStepsRecorderCommand = new RelayCommand(StartProblemStepsRecorder);
            return _startProblemStepsRecorderCommand;
        }
    }

    /// <summary>
    /// The async lambda runs as an async void handler, so Execute returns at the first await;
    /// ExportSettings catches its own exceptions and reports them in SettingsExportImportInfo.
    /// </summary>
    public ICommand ExportSettingsCommand
    {
        get
        {
            if (_exportSettingsCommand == null)
                _exportSettingsCommand = new RelayCommand(async (x) => await ExportSettings());
            return _exportSettingsCommand;
        }
    }

    /// <summary>
    /// Same async void pattern as export; ImportSettings catches its exceptions and shows them in a
    /// message box.
    /// </summary>
    public ICommand ImportSettingsCommand
    {
        get
        {
            if (_importSettingsCommand == null)
                _importSettingsCommand = new RelayCommand(async (x) => await ImportSettings());
            return _importSettingsCommand;
        }
    }

    private void StartProblemStepsRecorder(object obj)
    {
        // Launches the Windows Problem Steps Recorder; nothing waits for it or checks its result.
        Process.Start("psr.exe");
    }

    /// <summary>
    /// Does nothing when the translator executable is missing; otherwise it passes the current
    /// language file if that exists, else the language folder if that exists, else no path, each
    /// quoted, followed by an optional title argument.
    /// </summary>
    public ICommand OpenTranslatorCommand
    {
        get
        {
            if (_openTranslatorCommand == null)
            {
                _openTranslatorCommand = new RelayCommand(o =>
                {
                    if (File.Exists(ApplicationPathHelper.GetTranslatorPath()))
                    {
                        // Starts with a space so it can follow a quoted path; with no title it
                        // stays empty. A title of App gives ` -title="App"`.
                        String additionalArguments = "";
                        if (!String.IsNullOrEmpty(AppInformation.Title))
                            additionalArguments = " -title=\"" + AppInformation.Title + "\"";

                        if (!string.IsNullOrEmpty(LanguageViewModel.CurrentLanguage.FilePath) &&
                            File.Exists(LanguageViewModel.CurrentLanguage.FilePath))
                            Process.Start(ApplicationPathHelper.GetTranslatorPath(),
                                "\"" + LanguageViewModel.CurrentLanguage.FilePath + "\"" + additionalArguments);
                        else if (!string.IsNullOrEmpty(ApplicationPathHelper.GetLanguageFolderPath()) &&
                                 Directory.Exists(ApplicationPathHelper.GetLanguageFolderPath()))
                        {
                            String languageFolderPath = ApplicationPathHelper.GetLanguageFolderPath();
                            Process.Start(ApplicationPathHelper.GetTranslatorPath(),
                                "\"" + languageFolderPath + "\"" + additionalArguments);
                        }
                        else
                        {
                            Process.Start(ApplicationPathHelper.GetTranslatorPath(), additionalArguments);
                        }
                    }
                });
            }

            return _openTranslatorCommand;
        }
    }

    /// <summary>
    /// A new command is built on each read; it opens _manualUpdateUri only when an earlier search
    /// stored one, and otherwise does nothing.
    /// </summary>
    public ICommand OpenUpdateUriCommand
    {
        get
        {
            _openUpdateUriCommand = new RelayCommand(o =>
            {
                if (this._manualUpdateUri != null)
                    InternetHelper.OpenUrl(this._manualUpdateUri.ToString());
            });
            return _openUpdateUriCommand;
        }
    }

    public ICommand SearchForUpdateCommand
    {
        get
        {
            if (_searchForUpdateCommand == null)
            {
                _searchForUpdateCommand = new RelayCommand(o =>
                {
                    // Passed as the debug flag to both update calls below; fixed to false here.
                    var isDebug = false;

                    // Reset first so a link or flag from an earlier search does not stay visible
                    // or openable while this check runs.
                    _manualUpdateUri = null;
                    RedirectUpdateIsAvailable = false;
                    UpdateIsAvailable = false;
                    if (_abUpdateManager == null)
                    {
                        // Built once from the facade's update host, token and download directory,
                        // then kept in the field for later searches.
                        _abUpdateManager = new AbUpdateManager(Logger,
                            new AbUpdate.Model.Remote.RemoteUpdateService(Logger, new AbUpdate.Model.Remote.RemoteUpdateEndpoint(AppInformation, Logger,
                                AbUpdate.AbUpdateFacade.RemoteUpdateHost,
                                AbUpdate.AbUpdateFacade.UpdateToken),
                                AbUpdate.AbUpdateFacade.GetDownloadDirectory(AppInformation, Logger)));
                    }

                    // TryFindResource returns null for a missing key, and the as cast keeps that
                    // null, so a missing resource leaves the text empty instead of throwing.
                    this.UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.CheckingForUpdate") as string;

                    // The continuation runs after the check finishes, whether it succeeded or
                    // threw; result.Result is read only after the IsFaulted test, since reading it
                    // on a faulted task would throw.
                    _abUpdateManager.CheckForUpdateAsync(AppInformation, LanguageViewModel.CurrentLanguage.CultureInfo, isDebug).
                        ContinueWith(result =>
                        {
                            // A failed check (no update server, an answer it cannot read) says so.
                            if (result.IsFaulted)
                            {
                                Logger?.Error("Update check failed", result.Exception);
                                this.UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.Error") as string;
                                return;
                            }
                            UpdateIsAvailable = result.Result.IsUpdateAvailable;
                            if (UpdateIsAvailable)
                            {
                                this.UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.UpdateFound") as string;

                                // Auto updates are downloaded by the manager, which reports
                                // progress through the callback; any other update type goes to the
                                // else branch, which only offers a link.
                                if (result.Result.UpdateType == UpdateType.AutoUpdate)
                                    _abUpdateManager.RetrieveUpdateAsync(AppInformation,
                                        LanguageViewModel.CurrentLanguage.CultureInfo, isDebug, e =>
                                        {
                                            // Each reported state maps to a status line: download
                                            // progress, download error, restarting and
                                            // post-restart get text, the other named states clear
                                            // it, and an unlisted state shows the error text.
                                            switch (e.UpdateDownloadState)
                                            {
                                                case UpdateDownloadState.Idle:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.Downloading:
                                                    // The raw byte counts are wrapped in ByteSize so the
                                                    // format shows readable sizes; the format comes from
                                                    // the cached _updateDownloadProgressText.
                                                    UpdateDownloadText = string.Format(_updateDownloadProgressText, ByteSize.FromBytes(e.DownloadProgress), ByteSize.FromBytes(e.DownloadSize));
                                                    break;
                                                case UpdateDownloadState.DownloadComplete:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.DownloadError:
                                                    UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.Error") as string;
                                                    break;
                                                case UpdateDownloadState.Cancelling:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.Canceled:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.Installing:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.InstallComplete:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.WaitingForRestart:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.RestartRequested:
                                                    UpdateDownloadText = string.Empty;
                                                    break;
                                                case UpdateDownloadState.Restarting:
                                                    UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.FinishingUpdate") as string;
                                                    break;
                                                case UpdateDownloadState.PostRestart:
                                                    UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.UpdateFinished") as string;
                                                    break;
                                                default:
                                                    UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.Error") as string;
                                                    break;
                                            }
                                        });
                                else
                                {
                                    // The flag reveals the manual update link, and the stored URI
                                    // is what OpenUpdateUriCommand opens.
                                    RedirectUpdateIsAvailable = true;
                                    _manualUpdateUri = result.Result.UpdateUri;
                                    this.UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.ManualUpdateAvailable") as string;
                                }
                            }
                            else
                            {
                                this.UpdateDownloadText = Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.AlreadyNewestVersion") as string;
                            }
                        });
                });
            }

            return this._searchForUpdateCommand;
        }
    }

    /// <summary>
    /// Order: flags are cleared, language and configuration are stored, then design mode gets
    /// placeholder values and skips the logger, language view model and progress text, while at
    /// runtime the language view model is subscribed and the progress format is loaded.
    /// </summary>
    protected SettingsViewModelBase(AppInformation appInformation, ISettings settings, IAbLog logger,
        Language language, String userEmail, SettingsExportImportConfiguration configuration = null)
    {
        UpdateIsAvailable = false;
        RedirectUpdateIsAvailable = false;
        _manualUpdateUri = null;

        this._language = language;
        this._settingsExportImportConfiguration = configuration;

        // At design time the designer gets a BaseSettings and a placeholder AppInformation, so
        // bound properties can be read without the injected services.
        if (DebugHelper.IsDesignTime())
        {
            Settings = new BaseSettings();
            AppInformation = new AppInformation { Version = 100, CompanyName = "Awesome" };
        }
        else
        {
            Settings = settings;
            AppInformation = appInformation;
            Logger = logger;
            UserEmail = userEmail;

            if (language != null)
            {
                LanguageViewModel = new LanguageViewModel(Logger, language);
                LanguageViewModel.PropertyChanged += _languageViewModel_PropertyChanged;
            }

            if (this._settingsExportImportConfiguration == null)
            {
                // Falls back to the application-wide configuration; if that is null too, the
                // export and import section stays collapsed.
                this._settingsExportImportConfiguration = AbstractApplication.SettingsExportImportConfiguration;
            }

            UpdateProgressString();
        }
    }

    /// <summary>
    /// Only a CurrentLanguage change whose name differs from the stored one is saved, so choosing
    /// the same language again writes nothing; the progress format is then reloaded so the next
    /// download text uses the current resource.
    /// </summary>
    private void _languageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName.Equals(nameof(LanguageViewModel.CurrentLanguage)))
        {
            if (LanguageViewModel.CurrentLanguage?.LanguageName != this.Settings.Language)
            {
                this.Settings.Language = LanguageViewModel.CurrentLanguage?.LanguageName;
                SaveSettings();

                UpdateProgressString();
            }
        }
    }

    private void UpdateProgressString()
    {
        _updateDownloadProgressText =
            Application.Current.TryFindResource("MinoDor.UpdateSettings.UpdateCheck.DownloadProgress") as string;
    }

    /// <summary>
    /// An ArgumentException from Save is logged and swallowed, so the in-memory value stays changed
    /// without being persisted; other exceptions still reach the caller.
    /// </summary>
    protected void SaveSettings()
    {
        try
        {
            this.Settings?.Save();
        }
        catch (ArgumentException e) // Sometimes there are Exceptions in higher version, when you save after downgrade
        {
            Logger?.Error(e);
        }
    }

    private void OpenContactWebsite(object o)
    {
        // The helper builds the contact link from AppInformation and UserEmail.
        String contactUrl =
            ApplicationContactHelper.GetContactUrl(ApplicationContactHelper.Dialog.Contact, AppInformation, UserEmail);
        InternetHelper.OpenUrl(contactUrl);
    }

    private void OpenPrivacyPolicyWebsite(object o)
    {
        // Only a two-way choice: German gets the German page, and every other language gets the
        // English one.
        String privacyPolicyUrl =
            _language.IsGermanSelected ? "https://www.vendor.example/de/datenschutz" : "https://www.vendor.example/en/privacy";
        InternetHelper.OpenUrl(privacyPolicyUrl);
    }

    private void OpenTermsOfServiceWebsite(object o)
    {
        // Same German or English split as the privacy page.
        String termsOfServiceUrl =
            _language.IsGermanSelected ? "https://www.vendor.example/de/agb" : "https://www.vendor.example/en/terms";
        InternetHelper.OpenUrl(termsOfServiceUrl);
    }

    private void OpenUninstallInformationWebsite(object o)
    {
        // Same German or English split for the uninstall help page.
        String uninstallUrl =
            _language.IsGermanSelected ? "https://support.vendor.example/allgemein/wie-kann-ich-produkte-deinstallieren/"
                : "https://support.vendor.example/en/general/how-do-i-uninstall-products/";
        InternetHelper.OpenUrl(uninstallUrl);
    }

    /// <summary>
    /// Starts writing a zip of system information to the desktop without blocking, shows a progress
    /// text, and reports success or failure through CollectSystemInformationInfo when the write
    /// ends.
    /// </summary>
    private void CollectSystemInformation(object o)
    {
        Logger?.Info("Start collecting SystemInformation");

        // Starts from the desktop of the process user; the helper may move it to the logged-in
        // user's desktop, and a false result is only logged with the path that will be used.
        string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "SystemInformation.zip");
        var success = UserHelper.UpdatePathWithLoggedInUser(Logger, ref filePath);
        if (!success)
        {
            Logger?.Warn($"SystemInformation.zip will be saved at: {filePath}");
        }

        // The task starts right away and is not awaited here, so the method returns while the
        // write runs.
        Task<bool> t = SystemInfoHelper.WriteSysInfoToFile(filePath, this.AppInformation, this.Logger, AdditionalLogFiles);

        // - Task is fire and forget (should not block the UI)
        // - Any exception must not terminate process (aka fail fast)
        CollectSystemInformationInfo = (Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollection") as String) + " ...";
        // Set before the continuation is attached, so the command stays disabled until the final
        // continuation clears the flag.
        _collectSystemInformationOngoing = true;
        t.ContinueWith(writeTask =>
        {
            // A write that threw or was cancelled goes down the else branch like one that returned
            // false: reading Result on such a task would throw.
            if (writeTask.Status == TaskStatus.RanToCompletion && writeTask.Result)
            {
                var key = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionSucces") as string;
                // The success resource is a format that receives the zip name; if the resource is
                // missing, the info text is cleared instead.
                if (!string.IsNullOrEmpty(key))
                    CollectSystemInformationInfo = string.Format(key, "SystemInformation.zip");
                else CollectSystemInformationInfo = null;
            }
            else
            {
                // Exception is set only when the write threw.
                if (writeTask.Exception != null)
                {
                    foreach (var exception in writeTask.Exception.GetInnerExceptions())
                    {
                        Logger?.Error("Error while exporting SystemInformation:", exception);
                    }
                }

                // After a failure, any file at the target path is removed; a delete error is
                // swallowed so the status text below is still set.
                try
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    // ignored
                }

                var key = Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionError") as string;
                if (!string.IsNullOrEmpty(key))
                {
                    // When the app's local data folder holds .log or .json files, the error text
                    // points to that folder; otherwise the fatal error resource is shown.
                    var localAppDataPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation);

                    if (!string.IsNullOrEmpty(localAppDataPath) && Directory.Exists(localAppDataPath) &&
                        (Directory.GetFiles(localAppDataPath, "*.log").Length > 0 ||
                         Directory.GetFiles(localAppDataPath, "*.json").Length > 0))
                        CollectSystemInformationInfo = string.Format(key, localAppDataPath);
                    else
                        CollectSystemInformationInfo =
                            Application.Current.TryFindResource("MinoDor.SupportSettings.SystemInfoCollectionFatalError") as string;
                }
                else
                    CollectSystemInformationInfo = null;
            }

            // Reset info text after a while
            Task.Factory.StartNew(() =>
            {
                // Clears the text after 20 seconds only if it still holds the same value, so a
                // newer message set in the meantime stays; the sleep holds a pool thread for that
                // time.
                string collectedValue = CollectSystemInformationInfo;
                System.Threading.Thread.Sleep(20000);
                if (CollectSystemInformationInfo == collectedValue)
                    CollectSystemInformationInfo = null;
            });
        }).LogExceptions(Logger).ContinueWith(a =>
        {
            // Scheduled on the synchronization context current when CollectSystemInformation ran,
            // so when started from the command the flag reset and requery run on the UI thread.
            _collectSystemInformationOngoing = false;
            // Makes WPF evaluate CanExecute again, so the collect command becomes enabled once the
            // flag is false.
            CommandManager.InvalidateRequerySuggested();
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Checks the flags in a fixed order and returns on the first one set, so a combined value is
    /// decided by the earliest match: All accepts every version, then SameMajor wins over Newer,
    /// Older and ExactSame.
    /// </summary>
    protected virtual Boolean CheckVersionCompatiblity(VersionCompatibility versionCompatibility, Double settingsVersion, Double currentAppVersion)
    {
        if (versionCompatibility.HasFlag(VersionCompatibility.All))
        {
            return true;
        }
        if (versionCompatibility.HasFlag(VersionCompatibility.SameMajor))
        {
            // The major version is the whole part: 2.4 and 2.6 are both 2.
            return Math.Floor(settingsVersion) == Math.Floor(currentAppVersion);
        }
        if (versionCompatibility.HasFlag(VersionCompatibility.Newer))
        {
            // The settings version must be at least the app version: settings 2.5 against app 2.4
            // passes, settings 2.3 fails.
            return settingsVersion >= currentAppVersion;
        }
        if (versionCompatibility.HasFlag(VersionCompatibility.Older))
        {
            // The settings version must be at most the app version: settings 2.3 against app 2.4
            // passes, settings 2.5 fails.
            return settingsVersion <= currentAppVersion;
        }
        if (versionCompatibility.HasFlag(VersionCompatibility.ExactSame))
        {
            // An exact double comparison: 2.4 against 2.4 passes, while 2.40001 against 2.4 fails.
            return settingsVersion == currentAppVersion;
        }
        // Reached when none of the checked flags is set, which rejects the file.
        return false;
    }

    /// <summary>
    /// Writes the app name plus _Settings.zip (an AppName of Foo gives Foo_Settings.zip) to the
    /// desktop through SettingsExportImportHelper.CreateZip, and reports success or error in
    /// SettingsExportImportInfo; any exception is caught and reported as an export error.
    /// </summary>
    private async Task ExportSettings()
    {
        try
        {
            Logger?.Info("<CMD> Exporting settings");
            String filename = AppInformation.AppName + "_Settings.zip";
            String desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), filename);

            // Unlike in CollectSystemInformation, the helper's result is not checked here; the
            // path actually used is logged next.
            UserHelper.UpdatePathWithLoggedInUser(Logger, ref desktop);
            Logger?.Info($"Settings export will be saved at: {desktop}");

            Boolean wasSuccessful = await SettingsExportImportHelper.CreateZip(Logger, AppInformation, _settingsExportImportConfiguration, desktop);
            if (wasSuccessful)
            {
                // Export successful.
                SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Export.Finish");
                Logger?.Info("Exporting settings finished");
            }
            else
            {
                SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Export.Error");
            }
        }
        catch (Exception ex)
        {
            SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Export.Error");
            Logger?.Error($"Error while exporting settings: {SettingsExportImportInfo}", ex);
        }
    }

    /// <summary>
    /// The base throws NotImplementedException, which ImportSettings catches and reports as an
    /// import error after the backup and extraction have already run; derived classes override this
    /// to apply the extracted folder.
    /// </summary>
    protected virtual void ProcessSettingsImportData(SettingsExportImportConfiguration configuration, String importedSettingsFolder)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Steps run in this order, and each failure stops with a message box: pick a zip, check its
    /// metadata, back up the current settings, extract the chosen zip to a fresh folder, let the
    /// derived class process it, then flag the settings for replacement on restart. Cancelling the
    /// dialog does nothing.
    /// </summary>
    private async Task ImportSettings()
    {
        try
        {
            Logger?.Info("<CMD> Importing settings");

            // Open and select the ZIP file
            OpenFileDialog dialog = new OpenFileDialog();
            String desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            UserHelper.UpdatePathWithLoggedInUser(Logger, ref desktopFolder);
            dialog.InitialDirectory = desktopFolder;
            dialog.Multiselect = false;
            // A single selection, with the filter limiting the dialog to .zip files.
            dialog.Filter = "ZIP Files (*.zip)|*.zip";

            if (dialog.ShowDialog() == true)
            {
                SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Import.Ongoing");
                String zipFile = dialog.FileName;
                Logger?.Info($"Importing settings file: {zipFile}");

                Boolean wasSuccessful;

                // The backup of the current settings is written here before anything from the
                // chosen zip is extracted or applied.
                String appRootPath = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation), "SettingsBackup.zip");

                // Check if Settings file contains the correct AppID, Version, ...
                var metaDataResult = SettingsExportImportHelper.CheckMetadata(Logger, AppInformation, _settingsExportImportConfiguration.VersionCompatibility, CheckVersionCompatiblity, zipFile);
                // CheckVersionCompatiblity goes to the metadata check as a delegate, so an
                // override in a derived class decides the version test together with the
                // configured VersionCompatibility.
                if (metaDataResult != MetaDataCheckResult.Success)
                {
                    String errorTranslationKey = "";
                    switch (metaDataResult)
                    {
                        case MetaDataCheckResult.Unknown:
                            errorTranslationKey = "MinoDor.SettingsImportExport.Import.Error";
                            break;
                        case MetaDataCheckResult.FileMissing:
                            errorTranslationKey = "MinoDor.SettingsImportExport.Import.Error.InvalidZip";
                            break;
                        case MetaDataCheckResult.WrongAppId:
                            errorTranslationKey = "MinoDor.SettingsImportExport.Import.Error.AppIdNotMatch";
                            break;
                        case MetaDataCheckResult.InvalidVersion:
                            errorTranslationKey = "MinoDor.SettingsImportExport.Import.Error.VersionNotMatch";
                            break;
                    }

                    SettingsExportImportInfo = _language.GetTranslation(errorTranslationKey);
                    AbMessageBox.Show(SettingsExportImportInfo, 
                        _language.GetTranslation("MinoDor.SettingsImportExport.Import.Error"), MessageBoxButton.OK, AbMessageBoxImage.Error);
                    return;
                }

                // Create settings backup from current version
                wasSuccessful = await SettingsExportImportHelper.CreateZip(Logger, AppInformation, _settingsExportImportConfiguration, appRootPath);
                // The import stops here if the backup could not be written, before any earlier
                // extraction folder is deleted.
                if (!wasSuccessful)
                {
                    SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Import.Error.FailInBackup");
                    Logger?.Error($"Error while importing settings: {SettingsExportImportInfo}");
                    AbMessageBox.Show(SettingsExportImportInfo, 
                        _language.GetTranslation("MinoDor.SettingsImportExport.Import.Error"), MessageBoxButton.OK, AbMessageBoxImage.Error);
                    return;
                }

                // Unzip settings file to restore it correctly (read/write problems)
                String settingsExtractedFolder = Path.Combine(ApplicationPathHelper.GetApplicationLocalAppDataPath(AppInformation), "SettingsImport");
                // An earlier extraction is deleted recursively, so the processing step sees only
                // files from this zip.
                if (Directory.Exists(settingsExtractedFolder))
                {
                    Directory.Delete(settingsExtractedFolder, true);
                }

                wasSuccessful = SettingsExportImportHelper.ExtractZipFile(Logger, AppInformation, zipFile, settingsExtractedFolder);
                if (!wasSuccessful)
                {
                    SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Import.Error");
                    // Unlike the earlier error boxes, this one is shown without a title.
                    AbMessageBox.Show(SettingsExportImportInfo, null, MessageBoxButton.OK, AbMessageBoxImage.Error);
                    return;
                }

                // Start process data
                ProcessSettingsImportData(_settingsExportImportConfiguration, settingsExtractedFolder);

                SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Import.Finish");

                // Replace settings on start and shutdown
                this.Settings.ReplaceSettingsOnRestart = true;
                // Saved directly rather than through SaveSettings, so any exception from Save
                // reaches the outer catch and is reported as an import error.
                this.Settings.Save();
                Logger?.Info($"Setting replace on restart flag");

                // Shown only after the restart flag is saved; the imported settings take effect
                // once the app restarts.
                AbMessageBox.Show(_language.GetTranslation("MinoDor.SettingsImportExport.Import.AskForRestart.Desc"), _language.GetTranslation("MinoDor.SettingsImportExport.Import.AskForRestart.Title"), MessageBoxButton.OK, AbMessageBoxImage.Information);
            }
        }
        catch (Exception ex)
        {
            // Any step that throws, including ProcessSettingsImportData and the folder delete,
            // ends here with the generic import error box.
            SettingsExportImportInfo = _language.GetTranslation("MinoDor.SettingsImportExport.Import.Error");
            Logger?.Error($"Error while importing settings", ex);
            AbMessageBox.Show(SettingsExportImportInfo, null, MessageBoxButton.OK, AbMessageBoxImage.Error);
        }
    }
}
