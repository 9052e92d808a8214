/*
 * Exposes firewall state to the UI: lists of blocked and allowed entries and suspicious folders
 * are rebuilt from FirewallController on each read, settings are loaded from and saved to a JSON
 * file, and a pause can end by itself after a number of minutes. Each settings setter updates
 * _firewallSettings, rewrites the whole file under _settingsLock and, for the active and
 * notification flags, also pushes the value into FirewallController. Pausing sets the controller
 * flag and can start a one-shot timer whose handler clears it. Setting ActiveFirewall stops any
 * pause timer and clears the pause first. Invoker makes bindings re-read the lists.
 */
using AbCommons.Collections;
using AbCommons.Commands;
using AbCommons.ViewModels;
using AbLog.Commons.Interfaces;
using Ookii.Dialogs.Wpf;
using StartupStar.Controller;
using StartupStar.Helper;
using StartupStar.Model;
using StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall;
using System.Timers;
using System.Windows.Input;

namespace StartupStar.ViewModel.ViewModels
{
    public class FirewallViewModel : BaseViewModel
    {
        /// <summary>
        /// Refers to the most recently constructed instance.
        /// </summary>
        public static FirewallViewModel This;

        private readonly IAbLog _log;
        /// <summary>
        /// The three collections are kept as single instances and cleared and refilled in their
        /// getters, so a bound view keeps the same collection object.
        /// </summary>
        private readonly ThreadSafeObservableCollection<FirewallItemViewModel> _firewallAllowItemViewModels = new ThreadSafeObservableCollection<FirewallItemViewModel>();
        private readonly ThreadSafeObservableCollection<FirewallItemViewModel> _firewallItemViewModels = new ThreadSafeObservableCollection<FirewallItemViewModel>();
        private readonly ThreadSafeObservableCollection<string> _suspiciousFolders = new ThreadSafeObservableCollection<string>();
        private readonly object _timerLock = new object();
        private readonly object _settingsLock = new object();
        private FirewallInfoViewModel _firewallInfos;
        private FirewallSettings _firewallSettings;
        private Timer _pauseTimer;
        public ThreadSafeObservableCollection<FirewallItemViewModel> FirewallItemViewModels
        {
            get
            {
                // Every read clears and reloads the entries from the controller, so reading the
                // property is also how the list is refreshed.
                _firewallItemViewModels.Clear();
                foreach (var firewallEntry in FirewallController.GetBlockedEntries())
                {
                    _firewallItemViewModels.Add(new FirewallItemViewModel(firewallEntry));
                }
                return _firewallItemViewModels;
            }
        }

        public ThreadSafeObservableCollection<FirewallItemViewModel> FirewallAllowItemViewModels
        {
            get
            {
                _firewallAllowItemViewModels.Clear();
                foreach (var firewallEntry in FirewallController.GetAllowEntries())
                {
                    _firewallAllowItemViewModels.Add(new FirewallItemViewModel(firewallEntry));
                }
                return _firewallAllowItemViewModels;
            }
        }

        public ThreadSafeObservableCollection<string> SuspiciousFolders
        {
            get
            {
                _suspiciousFolders.Clear();
                foreach (var folder in FirewallController.GetSuspiciousFolders())
                {
                    _suspiciousFolders.Add(folder);
                }
                return _suspiciousFolders;
            }
        }

        /// <summary>
        /// Reading either Has property rebuilds the whole matching list before counting it.
        /// </summary>
        public bool HasAllowEntries => FirewallAllowItemViewModels.Count > 0;

        public bool HasBlockEntries => FirewallItemViewModels.Count > 0;

        public FirewallInfoViewModel FirewallInfos
        {
            get
            {
                // Built and initialised on first read only; later reads return the same object
                // unless the setter replaces it.
                _firewallInfos = _firewallInfos ?? new FirewallInfoViewModel().Init();
                return _firewallInfos;
            }
            set
            {
                _firewallInfos = value;
                InvokePropertyChanged();
            }
        }

        public FirewallStatus FirewallStatus
        {
            get
            {
                // An inactive firewall reports Disabled whatever the pause flag says; only an
                // active one can report Paused.
                if (!_firewallSettings.ActiveFirewall)
                    return FirewallStatus.Disabled;
                return FirewallPaused ? FirewallStatus.Paused : FirewallStatus.Running;
            }
        }

        public bool FirewallPaused
        {
            // The pause flag lives in FirewallController, not in the saved settings.
            get => FirewallController.PauseFirewall;
            private set
            {
                FirewallController.PauseFirewall = value;
                InvokePropertyChanged();
                InvokePropertyChanged(nameof(ActiveFirewall));
                InvokePropertyChanged(nameof(FirewallStatus));
            }
        }

        public bool ActiveFirewall
        {
            // Reads false while paused even when the saved setting is on, so a bound toggle shows
            // off during a pause.
            get => _firewallSettings.ActiveFirewall && !FirewallPaused;
            set
            {
                // Any explicit toggle cancels a pending auto-resume and clears the pause, so the
                // timer cannot later unpause a firewall whose state was changed by hand.
                StopTimer();
                FirewallPaused = false;
                _firewallSettings.ActiveFirewall = value;
                // The setting is written to the file before the firewall is started or stopped.
                SaveFirewallSettingsToFile();
                if (_firewallSettings.ActiveFirewall)
                {
                    FirewallController.StartFirewall();
                }
                else
                {
                    FirewallController.StopFirewall();
                }

                InvokePropertyChanged();
                InvokePropertyChanged(nameof(FirewallStatus));
            }
        }

        public bool MinimizeToTrayIfIsActive
        {
            get => _firewallSettings.MinimizeToTrayIfIsActive;
            set
            {
                _firewallSettings.MinimizeToTrayIfIsActive = value;
                SaveFirewallSettingsToFile();

                InvokePropertyChanged();
            }
        }

        public bool ShowNotificationsOnBlockEntry
        {
            get => _firewallSettings.ShowNotificationsOnBlockEntry;
            set
            {
                _firewallSettings.ShowNotificationsOnBlockEntry = value;
                SaveFirewallSettingsToFile();
                // Besides being saved, the flag is copied into the controller so it takes effect
                // at once.
                FirewallController.ShowNotificationsOnBlockEntry = value;
                InvokePropertyChanged();
            }
        }

        public bool ShowNotificationsForSuspiciousFolders
        {
            get => _firewallSettings.ShowNotificationsForSuspiciousFolders;
            set
            {
                _firewallSettings.ShowNotificationsForSuspiciousFolders = value;
                SaveFirewallSettingsToFile();
                FirewallController.ShowNotificationsForSuspiciousFolders = value;

                InvokePropertyChanged();
            }
        }

        public ICommand AddSuspiciousFolderCommand { get; private set; }
        public ICommand RemoveSuspiciousFolderCommand { get; private set; }
        public ICommand ResetSuspiciousFoldersCommand { get; private set; }

        public FirewallViewModel(IAbLog log)
        {
            _log = log;

            This = this;

            AddSuspiciousFolderCommand = new RelayCommand(AddSuspiciousFolder);
            RemoveSuspiciousFolderCommand = new RelayCommand(RemoveSuspiciousFolder);
            ResetSuspiciousFoldersCommand = new RelayCommand(ResetSuspiciousFolders);
            // Loading runs through the property setters, so constructing the view model also
            // rewrites the settings file and starts or stops the firewall.
            LoadFirewallSettingsFromFile();
        }

        public void Invoker()
        {
            InvokePropertyChanged(nameof(FirewallItemViewModels));
            InvokePropertyChanged(nameof(FirewallAllowItemViewModels));
            InvokePropertyChanged(nameof(HasBlockEntries));
            InvokePropertyChanged(nameof(HasAllowEntries));
            InvokePropertyChanged(nameof(SuspiciousFolders));
        }

        public void PauseFirewall(int minutes)
        {
            FirewallPaused = true;
            // A value of zero or less pauses with no timer, so the pause lasts until
            // ActiveFirewall is set.
            if (minutes > 0)
            {
                StartTimer(minutes);
            }
        }

        public void StopTimer()
        {
            // Shares _timerLock with StartTimer so stopping and replacing the timer cannot
            // overlap.
            lock (_timerLock)
            {
                if (_pauseTimer != null)
                {
                    _pauseTimer.Stop();
                    _pauseTimer.Dispose();
                }
            }
        }

        private void LoadFirewallSettingsFromFile()
        {
            lock (_settingsLock)
            {
                var configFile = JSONHelper.ReadFromJsonFile<FirewallSettings>(StringConstants.FirewallSettingsFileName);
                // When the reader returns null, default settings are used instead.
                if (configFile == null)
                {
                    _firewallSettings = new FirewallSettings();
                }
                else
                {
                    _firewallSettings = configFile;
                }

                // Re-assigning each value through its property runs the setter side effects:
                // saving, starting or stopping the firewall, and copying the notification flags
                // into the controller. The setters take _settingsLock again, which works because
                // lock is re-entrant on the same thread.
                ActiveFirewall = _firewallSettings?.ActiveFirewall ?? true;
                MinimizeToTrayIfIsActive = _firewallSettings?.MinimizeToTrayIfIsActive ?? true;
                ShowNotificationsOnBlockEntry = _firewallSettings?.ShowNotificationsOnBlockEntry ?? true;
                ShowNotificationsForSuspiciousFolders = _firewallSettings?.ShowNotificationsForSuspiciousFolders ?? true;
            }
        }

        private void AddSuspiciousFolder(object obj)
        {
            var saveFileDialog = new VistaFolderBrowserDialog();
            // ShowDialog returns a nullable bool; a cancelled dialog or null adds nothing.
            if (saveFileDialog.ShowDialog() == true)
            {
                FirewallController.AddSuspiciousFolder(saveFileDialog.SelectedPath);
            }
        }

        private void RemoveSuspiciousFolder(object obj)
        {
            // The command parameter must be the folder path as a string; any other type is
            // ignored.
            if (obj is string folder)
            {
                FirewallController.RemoveSuspiciousFolder(folder);
            }
        }

        private void ResetSuspiciousFolders(object obj)
        {
            FirewallController.ResetSuspiciousFolders();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the unpause and its
        /// notifications come from that thread.
        /// </summary>
        private void PauseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            FirewallPaused = false;
            StopTimer();
        }

        private void SaveFirewallSettingsToFile()
        {
            lock (_settingsLock)
            {
                JSONHelper.WriteToJsonFile(StringConstants.FirewallSettingsFileName, _firewallSettings, false);
            }
        }

        private void StartTimer(int minutes)
        {
            lock (_timerLock)
            {
                if (_pauseTimer != null)
                {
                    _pauseTimer.Stop();
                    _pauseTimer.Dispose();
                }

                // AutoReset false makes the timer fire once; the interval is in milliseconds, so
                // 15 minutes gives 15 * 60 * 1000 = 900000.
                _pauseTimer = new Timer
                {
                    AutoReset = false,
                    Interval = minutes * 60 * 1000
                };
                _pauseTimer.Elapsed += PauseTimer_Elapsed;
                _pauseTimer.Start();
            }
        }
    }
}
