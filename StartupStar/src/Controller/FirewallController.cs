/*
 * Watches the per-user and all-users startup folders, the scheduled-task folder and a fixed set of
 * registry locations chosen by AutorunType values, and sends every new autostart entry to
 * OnNewEntry. OnNewEntry skips this program's own task, skips allowed or one-shot ignored entries,
 * and only reloads data while protection is stopped or paused. It deletes entries that match a
 * block rule, and shows every other entry in a window that also says whether it starts from a
 * suspicious folder. The block, allow and suspicious-folder lists are static fields backed by JSON
 * files, and each edit rewrites the matching file. The static constructor loads the lists and
 * starts all watchers before any member is used, and StartFirewall, PlayFirewall and StopFirewall
 * decide whether new entries are acted upon.
 */
using AbCommons.Helper;
using MinoDor;
using StartupLogic;
using log4net;
using Microsoft.Win32;
using StartupStar.Controller.RegistryMonitor;
using StartupStar.Helper;
using StartupStar.Model;
using StartupStar.Model.Enum;
using StartupStar.ViewModel.ViewModels;
using StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall;
using StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem;
using StartupStar.View.Windows;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace StartupStar.Controller
{
    /// <summary>
    /// Central autostart watcher. Its static state is loaded once by the static constructor. Block
    /// and allow list changes are serialized on _lock and suspicious folder changes on _suspiciousFoldersLock.
    /// </summary>
    public static class FirewallController
    {
        /// <summary>
        /// Holds every registry watcher started by InitFirewall. The static list keeps them
        /// reachable for the life of the process.
        /// </summary>
        private static readonly List<RegistrySystemWatcher> _watcherList = new List<RegistrySystemWatcher>();
        private static readonly ILog _logger = LogManager.GetLogger(StringConstants.FirewallLoggerName);
        /// <summary>
        /// The block and allow edit methods take this lock, and IsIgnoreItem takes it while it
        /// reads the allow list and edits the ignore lists. BlockTheEntry calls RemoveAllowEntry
        /// while holding it; this works because a C# lock is reentrant on the same thread.
        /// </summary>
        private static readonly object _lock = new object();
        private static readonly object _suspiciousFoldersLock = new object();
        /// <summary>
        /// Registry locations watched on every system. InitFirewall opens each one read-only and
        /// skips a location whose key cannot be opened.
        /// </summary>
        private static readonly List<AutorunType> _autoRun = new List<AutorunType>()
        {
            AutorunType.LocalRun,
            AutorunType.UserRun,
            AutorunType.UserRunOnce,
            AutorunType.LocalServices,
            AutorunType.LocalServicesOnce,
            AutorunType.LocalSpecialRun,
            AutorunType.UserSpecialRun
        };

        /// <summary>
        /// Wow6432 locations, watched only when WindowsVersionHelper reports a 64-bit system.
        /// </summary>
        private static readonly List<AutorunType> _autoRun64bit = new List<AutorunType>()
        {
            AutorunType.LocalRunWow6432,
            AutorunType.LocalRunOnceWow6432
        };

        /// <summary>
        /// Policy locations, watched on every system in a loop of their own.
        /// </summary>
        private static readonly List<AutorunType> _policies = new List<AutorunType>()
        {
            AutorunType.LocalPolicies,
            AutorunType.UserPolicies
        };

        /// <summary>
        /// The three folder watchers stay in fields so they keep raising events. Each stays null if
        /// its folder did not exist when InitFirewall ran.
        /// </summary>
        private static FileSystemWatcher _watcherUserAutorun;
        private static FileSystemWatcher _watcherAllUsersAutorun;
        private static FileSystemWatcher _watcherTaskSchedulerAutorun;
        /// <summary>
        /// Cached lists. Every getter and editor loads one from its JSON file if it is still null,
        /// and turns a null read into an empty list.
        /// </summary>
        private static List<FirewallEntry> _blockedEntries;
        private static List<FirewallEntry> _allowEntries;
        private static List<string> _suspiciousFolders;
        /// <summary>
        /// Set by StartFirewall and PlayFirewall and cleared by StopFirewall. While it is false,
        /// OnNewEntry only reloads data.
        /// </summary>
        private static bool _toProtectUser = false;
        /// <summary>
        /// One-shot ignore list: IsIgnoreItem removes the first record matching an event and
        /// ignores that single event. A later event for the same entry is handled normally.
        /// </summary>
        public static List<IAutostartEntry> IgnoreForBackup = new List<IAutostartEntry>();
        public static List<IAutostartEntry> IgnoreForSelfAdding = new List<IAutostartEntry>();
        /// <summary>
        /// While true, OnNewEntry only reloads data. StartFirewall and PlayFirewall clear it;
        /// StopFirewall leaves it unchanged.
        /// </summary>
        public static bool PauseFirewall = false;
        /// <summary>
        /// When true, a blocked entry also raises the blocked window and bumps its counters. The
        /// entry is deleted either way.
        /// </summary>
        public static bool ShowNotificationsOnBlockEntry = false;
        /// <summary>
        /// Only when true is the entry path tested against the suspicious folders; otherwise the
        /// found window always receives false.
        /// </summary>
        public static bool ShowNotificationsForSuspiciousFolders = false;

        /// <summary>
        /// kernel32 GetSystemWow64Directory returns the number of characters copied, or 0 when it
        /// fails, which it does on 32-bit Windows. Is64bit relies on this.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemWow64Directory")]
        static extern uint GetSystemWow64Directory([Out] StringBuilder lpBuffer, uint uSize);

        /// <summary>
        /// The runtime runs this once, before the first static member is used. An exception
        /// escaping InitFirewall here makes the class unusable for the rest of the process, because
        /// the TypeInitializationException is cached.
        /// </summary>
        static FirewallController()
        {
            InitFirewall();
        }

        /// <summary>
        /// Get a list of blocked entries. When the path is invalid, the entry will get removed from the list and applies the changes to the json file but does not unblock.
        /// </summary>
        /// <returns></returns>
        public static List<FirewallEntry> GetBlockedEntries()
        {
            // Loads the list on first use. The static constructor normally fills it already.
            _blockedEntries = _blockedEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName) ?? new List<FirewallEntry>());

            List<FirewallEntry> retList = new List<FirewallEntry>();
            // Records to drop are collected first and removed after the loop. DeBlockTheEntry
            // changes _blockedEntries, and changing a List during foreach throws
            // InvalidOperationException.
            List<FirewallEntry> toDelete = new List<FirewallEntry>();
            foreach (var blockedEntry in _blockedEntries)
            {
                // A path kept in quotes names the same file.
                if (!File.Exists(blockedEntry.EntryPath.Trim('"')))
                {
                    toDelete.Add(blockedEntry);
                    continue;
                }
                retList.Add(blockedEntry);
            }

            foreach (var entryToDelete in toDelete)
            {
                // DeBlockTheEntry matches by substring, so it also drops any other block record
                // whose path contains this one. It rewrites the JSON file and refreshes the views
                // once per removed path.
                DeBlockTheEntry(entryToDelete);
            }

            return retList;
        }

        /// <summary>
        /// Get a list of allowed entries. When the path is invalid, the entry will get removed from the list and applies the changes to the json file but does not deny.
        /// </summary>
        /// <returns></returns>
        public static List<FirewallEntry> GetAllowEntries()
        {
            // Same pattern as GetBlockedEntries, applied to the allow list and its own JSON file.
            // Surrounding quotes are trimmed before the existence check.
            _allowEntries = _allowEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallAllowEntriesFileName) ?? new List<FirewallEntry>());

            List<FirewallEntry> toDelete = new List<FirewallEntry>();
            List<FirewallEntry> retList = new List<FirewallEntry>();
            foreach (var allowEntry in _allowEntries)
            {
                if (!File.Exists(allowEntry.EntryPath.Trim('"')))
                {
                    toDelete.Add(allowEntry);
                    continue;
                }

                retList.Add(allowEntry);
            }

            foreach (var entryToDelete in toDelete)
            {
                // RemoveAllowEntry also matches by substring and rewrites the file each time.
                RemoveAllowEntry(entryToDelete);
            }

            return retList;
        }

        /// <summary>
        /// Get a list of suspicious folders. When a folder is invalid, the folder will get removed from the list and applies the changes to the json file.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSuspiciousFolders()
        {
            // Folders are checked with Directory.Exists. A folder that has vanished is removed
            // from the list and the file.
            _suspiciousFolders = _suspiciousFolders ?? (JSONHelper.ReadFromJsonFile<List<string>>(StringConstants.FirewallSuspiciousFoldersFileName) ?? new List<string>());

            List<string> toDelete = new List<string>();
            List<string> retList = new List<string>();
            foreach (var suspiciousFolder in _suspiciousFolders)
            {
                if (!Directory.Exists(suspiciousFolder))
                {
                    toDelete.Add(suspiciousFolder);
                    continue;
                }

                retList.Add(suspiciousFolder);
            }

            foreach (var folderToDelete in toDelete)
            {
                // RemoveSuspiciousFolder removes only the first exact match. Emptying the list
                // here does not bring back the defaults; only InitFirewall refills an empty list.
                RemoveSuspiciousFolder(folderToDelete);
            }

            return retList;
        }

        /// <summary>
        /// Activate the protection and create the firewall autostart entry.
        /// </summary>
        public static void StartFirewall()
        {
            // Shows the tray icon, arms protection, clears a pause and creates the logon task
            // built by GetFirewallEntry.
            MainWindow.WindowNotifyIcon.Visible = true;
            _toProtectUser = true;
            PauseFirewall = false;
            GetFirewallEntry().Create();
        }

        /// <summary>
        /// Deactivate the protection and delete the firewall autostart entry.
        /// </summary>
        public static void StopFirewall()
        {
            // Deletes the logon task before hiding the icon and disarming. PauseFirewall keeps its
            // value.
            GetFirewallEntry().Delete();
            MainWindow.WindowNotifyIcon.Visible = false;
            _toProtectUser = false;
        }

        /// <summary>
        /// Activate the protection without creating the firewall entry.
        /// </summary>
        public static void PlayFirewall()
        {
            // Arms protection without touching the logon task or the tray icon.
            _toProtectUser = true;
            PauseFirewall = false;
        }

        /// <summary>
        /// The firewall scope is valid or not.
        /// </summary>
        /// <returns></returns>
        public static bool FirewallIsActive()
        {
            // Reflects only _toProtectUser. A paused firewall still reports true here.
            return _toProtectUser;
        }

        /// <summary>
        /// Returns the firewall entry.
        /// </summary>
        /// <returns></returns>
        public static TaskSchedulerEntry GetFirewallEntry()
        {
            // Builds a new entry on every call: this program's executable with "-minimized", for
            // all users, as admin, at logon with Delay 1. IsFireWallSelfItem uses the same entry
            // to recognize the program's own task. The as-cast gives null if GetEntry returns
            // another entry type.
            return new ItemViewModel()
            {
                Name = StringConstants.FirewallTaskSchedulerName,
                AsAdmin = true,
                ExePath = Path.Combine(ApplicationPathHelper.GetApplicationPath(), "StartupStar.exe"),
                NewItem = true,
                ForAll = true,
                StartType = StartType.TaskLogon,
                Parameter = "-minimized",
                SelectedLocation = Location.TaskScheduler,
                Delay = 1
            }.GetEntry() as TaskSchedulerEntry;
        }

        /// <summary>
        /// Each call reloads all three lists, overwriting the cache, then creates and starts a new
        /// set of watchers, adding more registry watchers to _watcherList. The static constructor
        /// makes the first call.
        /// </summary>
        public static void InitFirewall()
        {
            _blockedEntries = JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName) ?? new List<FirewallEntry>();
            _allowEntries = JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallAllowEntriesFileName) ?? new List<FirewallEntry>();
            _suspiciousFolders = JSONHelper.ReadFromJsonFile<List<string>>(StringConstants.FirewallSuspiciousFoldersFileName) ?? new List<string>();

            // An empty list, whether from a missing file or from a file with no folders, is
            // replaced by the defaults and written back. On a first run this stores whichever of
            // the local app data, Downloads, Recent and Windows temp folders exist.
            if (_suspiciousFolders.Count == 0)
            {
                _suspiciousFolders = GetDefaultSuspiciousFolders().ToList();
                JSONHelper.WriteToJsonFile(StringConstants.FirewallSuspiciousFoldersFileName, _suspiciousFolders, false);
            }

            // In the user startup folder, a new file goes to NewFromFolder as UserAutorun. Changes
            // and deletions only reload the data.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Startup);

            if (Directory.Exists(path))
            {
                _watcherUserAutorun = new FileSystemWatcher(path);
                _watcherUserAutorun.Created += WatcherUserAutorun_Created;
                _watcherUserAutorun.Changed += WatcherEntryChanged;
                _watcherUserAutorun.Deleted += WatcherEntryChanged;

                // Raising is switched on only after the handlers are attached.
                _watcherUserAutorun.EnableRaisingEvents = true;
            }

            // The all-users startup folder uses the same setup, but new files are typed as
            // AllUsersAutorun.
            path = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);

            if (Directory.Exists(path))
            {
                _watcherAllUsersAutorun = new FileSystemWatcher(path);
                _watcherAllUsersAutorun.Created += WatcherEntryCreated;
                _watcherAllUsersAutorun.Changed += WatcherEntryChanged;
                _watcherAllUsersAutorun.Deleted += WatcherEntryChanged;

                _watcherAllUsersAutorun.EnableRaisingEvents = true;
            }

            // Fixed task folder. IncludeSubdirectories lets tasks stored in subfolders raise
            // events too. New files are typed as TaskScheduler.
            path = @"C:\Windows\System32\Tasks";
            if (Directory.Exists(path))
            {
                _watcherTaskSchedulerAutorun = new FileSystemWatcher(path)
                {
                    IncludeSubdirectories = true,
                    EnableRaisingEvents = true
                };
                _watcherTaskSchedulerAutorun.Created += WatcherTaskSchedulerAutorunCreated;
                _watcherTaskSchedulerAutorun.Changed += WatcherEntryChanged;
                _watcherTaskSchedulerAutorun.Deleted += WatcherEntryChanged;
            }

            // For each location, the key path and root key come from AutostartEntry and the key is
            // opened read-only. A missing key gives null and is skipped, and any exception is
            // logged so the remaining locations are still watched. The watcher is named with the
            // enum name, which Watcher_NewRegistryItem parses back into an AutorunType.
            foreach (var autorunType in _autoRun)
            {
                try
                {
                    var key = AutostartEntry.RegistryPathOfItem(autorunType, true);

                    var registry = AutostartEntry.RootKeyOfItem(autorunType)
                        .OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree);
                    if (registry == null) continue;

                    var watcher = new RegistrySystemWatcher(registry, autorunType.ToString());
                    watcher.Error += Watcher_Error;
                    watcher.NewRegistryItem += Watcher_NewRegistryItem;
                    watcher.ChangeRegistryItem += WatcherOnChangeRegistryItem;
                    watcher.Start();

                    _watcherList.Add(watcher);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            // The 64-bit key watchers are added only on 64-bit systems.
            if (AbCommons.Helper.WindowsVersionHelper.is64bit())
            {
                // Same setup as the loop above, applied to the Wow6432 locations.
                foreach (var autorunType in _autoRun64bit)
                {
                    try
                    {
                        var key = AutostartEntry.RegistryPathOfItem(autorunType, true);

                        var registry = AutostartEntry.RootKeyOfItem(autorunType)
                            .OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree);
                        if (registry == null) continue;

                        var watcher = new RegistrySystemWatcher(registry, autorunType.ToString());
                        watcher.Error += Watcher_Error;
                        watcher.NewRegistryItem += Watcher_NewRegistryItem;
                        watcher.ChangeRegistryItem += WatcherOnChangeRegistryItem;
                        watcher.Start();

                        _watcherList.Add(watcher);
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }

            // Same setup again for the policy locations.
            foreach (var autorunType in _policies)
            {
                try
                {
                    var key = AutostartEntry.RegistryPathOfItem(autorunType, true);

                    var registry = AutostartEntry.RootKeyOfItem(autorunType)
                        .OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree);
                    if (registry == null) continue;

                    var watcher = new RegistrySystemWatcher(registry, autorunType.ToString());
                    watcher.Error += Watcher_Error;
                    watcher.NewRegistryItem += Watcher_NewRegistryItem;
                    watcher.ChangeRegistryItem += WatcherOnChangeRegistryItem;
                    watcher.Start();

                    _watcherList.Add(watcher);
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Check for new entries, which are no firewall or user entries
        /// </summary>
        public static void CheckForNewItems()
        {
            // Compares the current startup entries with the snapshot in the last-entries JSON
            // file. Every current entry with no snapshot match goes to OnNewEntry. With no
            // snapshot file, nothing is reported. Example: the snapshot holds ("Foo",
            // "C:\foo.exe") and the system now has that entry plus ("Bar", "C:\bar.exe"), so only
            // Bar reaches OnNewEntry. The snapshot file is not updated here.
            var entries = new List<IAutostartEntry>(AutostartLogic.GetStartupEntries());
            var userEntries = new List<ItemViewModel>();
            var snapshot = JSONHelper.ReadFromJsonFile<List<BackupAutostartEntry>>(StringConstants.FirewallLastEntriesFileName);
            if (snapshot != null)
            {
                foreach (var snapshotEntry in snapshot)
                {
                    try
                    {
                        userEntries.Add(snapshotEntry.Entry);
                    }
                    catch (Exception e)
                    {
                        // If restoring the backed-up entry throws, a current entry with the same
                        // name stands in for it. Only when none exists is the entry logged as
                        // lost. The failed entry may be missing, so its name is read with care.
                        if (entries.Any(x => x.Name.Equals(snapshotEntry?.Entry?.Name)))
                        {
                            userEntries.Add(new ItemViewModel(entries.First(x => x.Name.Equals(snapshotEntry?.Entry?.Name))));
                        }
                        else
                        {
                            AbstractApplication.Log.Error(e.Message);
                            AbstractApplication.Log.Warn("Was not able to restore backed up entry: " + snapshotEntry?.Entry?.Name);
                        }
                    }
                }

                foreach (var entry in entries)
                {
                    bool found = false;
                    foreach (var userEntry in userEntries)
                    {
                        // A match needs both Name and Path to equal the snapshot's Name and
                        // ExePath exactly, case included. A renamed or moved entry therefore
                        // counts as new.
                        if (!entry.Name.Equals(userEntry.Name) || !entry.Path.Equals(userEntry.ExePath)) continue;
                        found = true;
                        break;
                    }

                    if (!found)
                    {
                        OnNewEntry(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Shared endpoint for the folder watchers, the registry watchers and CheckForNewItems. The
        /// order is: own task, count, ignore/stop/pause, block, found window. Window work goes
        /// through ViewHelper.ExecuteOnGuiThread because FileSystemWatcher events arrive on
        /// thread-pool threads.
        /// </summary>
        public static void OnNewEntry(IAutostartEntry autostartEntry)
        {
            if (IsFireWallSelfItem(autostartEntry))
                return;

            // Counts every event except the program's own task, including events that end at the
            // next check. IsIgnoreItem is evaluated first in that condition, so a matching
            // one-shot ignore record is used up even while protection is off or paused.
            FirewallViewModel.This.FirewallInfos.Auslöser++;
            // Allowed, one-shot ignored, stopped or paused events only reload the data and end
            // here, whatever the reload reports.
            if (IsIgnoreItem(autostartEntry) || !_toProtectUser || PauseFirewall)
            {
                DataViewModel.Reload();
                return;
            }

            // Block counters rise only when the notification is shown, and they rise inside the
            // GUI callback.
            if (CheckBlock(autostartEntry))
            {
                if (ShowNotificationsOnBlockEntry)
                {
                    ViewHelper.ExecuteOnGuiThread(() =>
                    {
                        FirewallViewModel.This.FirewallInfos.AuslöserReagiert++;
                        FirewallViewModel.This.FirewallInfos.AuslöserReagiertHidden++;
                        new NewEntryBlocked(autostartEntry).Show();
                    });
                }

                // Runs on the calling thread right away, without waiting for the window.
                autostartEntry.Delete();
                return;
            }

            // The suspicious-folder test runs before the window is queued. The window receives the
            // entry and the flag, and the user's choice is made there.
            bool startedFromSuspiciousFolder = ShowNotificationsForSuspiciousFolders && CheckForSuspiciousFolder(autostartEntry);
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                new NewEntryFound(autostartEntry, startedFromSuspiciousFolder).Show();
            });
        }

        /// <summary>
        /// Add a new blocked entry to block list, removes the allowed entry, if it is in the allowed list and deletes the entry.
        /// </summary>
        /// <param name="autostartEntry"></param>
        public static void BlockTheEntry(IAutostartEntry autostartEntry)
        {
            // Adds a block record, saves the block file, deletes the autostart entry, drops any
            // allow record with the same trimmed path, then refreshes the views and statistics. No
            // duplicate check is made, so blocking the same entry twice stores two records.
            lock (_lock)
            {
                FirewallEntry firewallEntry = new FirewallEntry(autostartEntry.Name, autostartEntry.Path);
                _blockedEntries = _blockedEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName) ?? new List<FirewallEntry>());

                _blockedEntries.Add(firewallEntry);

                JSONHelper.WriteToJsonFile(StringConstants.FirewallBlockEntriesFileName, _blockedEntries, false);

                autostartEntry.Delete();

                // Expects _allowEntries to be loaded already, which the static constructor does.
                // The test here is exact trimmed equality, but RemoveAllowEntry then removes every
                // allow record whose path contains this one.
                if (_allowEntries.Any(a => a.EntryPath.Trim().Equals(firewallEntry.EntryPath.Trim())))
                {
                    RemoveAllowEntry(firewallEntry);
                }

                FirewallViewModel.This.Invoker();
                DataViewModel.This?.InvokeStatistics();
            }
        }

        /// <summary>
        /// Add a new allowed entry to the allow list and removes the blocked entry, if it is in the blocked list.
        /// </summary>
        /// <param name="autostartEntry"></param>
        public static void AllowTheEntry(IAutostartEntry autostartEntry)
        {
            // Adds an allow record, removes block records with the same trimmed path, and saves
            // both files. No duplicate check is made. The autostart entry itself is left as it is.
            lock (_lock)
            {
                FirewallEntry firewallEntry = new FirewallEntry(autostartEntry.Name, autostartEntry.Path);
                _allowEntries = _allowEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallAllowEntriesFileName) ?? new List<FirewallEntry>());

                _allowEntries.Add(firewallEntry);

                // An allowed entry leaves the block list, which is saved too.
                _blockedEntries = _blockedEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName) ?? new List<FirewallEntry>());
                // RemoveAll returns the number removed. For example, block records " C:\a.exe" and
                // "C:\a.exe" both trim to the allowed path, so 2 are removed and the block file is
                // rewritten.
                if (_blockedEntries.RemoveAll(a => a.EntryPath.Trim().Equals(firewallEntry.EntryPath.Trim())) > 0)
                {
                    JSONHelper.WriteToJsonFile(StringConstants.FirewallBlockEntriesFileName, _blockedEntries, false);
                }

                JSONHelper.WriteToJsonFile(StringConstants.FirewallAllowEntriesFileName, _allowEntries, false);
                FirewallViewModel.This.Invoker();
            }
        }

        /// <summary>
        /// Remove the blocked entry from the block list.
        /// </summary>
        /// <param name="entry"></param>
        public static void DeBlockTheEntry(FirewallEntry entry)
        {
            // Removes every block record whose trimmed path contains the given trimmed path. For
            // example, C:\Tools\a.exe removes both C:\Tools\a.exe and the quoted "C:\Tools\a.exe".
            // An empty path is contained in every string and so clears the list. The file is
            // written even if nothing was removed.
            lock (_lock)
            {
                _blockedEntries = _blockedEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName) ?? new List<FirewallEntry>());

                for (int i = 0; i < _blockedEntries.Count; i++)
                {
                    FirewallEntry blockedEntry = _blockedEntries[i];
                    if (blockedEntry.EntryPath.Trim().Contains(entry.EntryPath.Trim()))
                    {
                        _blockedEntries.Remove(blockedEntry);
                        // Stepping back after a removal makes the loop test the element that
                        // shifted into index i. Without it, that element would be skipped.
                        i--;
                    }
                }

                JSONHelper.WriteToJsonFile(StringConstants.FirewallBlockEntriesFileName, _blockedEntries, false);

                DataViewModel.This?.MFirewallViewModel?.Invoker();
                DataViewModel.This?.InvokeStatistics();
            }
        }

        /// <summary>
        /// Remove the allowed entry from the allow list.
        /// </summary>
        /// <param name="entry"></param>
        public static void RemoveAllowEntry(FirewallEntry entry)
        {
            // Same substring rule as DeBlockTheEntry, applied to the allow list. The views are
            // refreshed, but not the statistics.
            lock (_lock)
            {
                _allowEntries = _allowEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallAllowEntriesFileName) ?? new List<FirewallEntry>());

                for (int i = 0; i < _allowEntries.Count; i++)
                {
                    FirewallEntry allowedEntry = _allowEntries[i];
                    if (allowedEntry.EntryPath.Trim().Contains(entry.EntryPath.Trim()))
                    {
                        _allowEntries.Remove(allowedEntry);
                        i--;
                    }
                }

                JSONHelper.WriteToJsonFile(StringConstants.FirewallAllowEntriesFileName, _allowEntries, false);

                DataViewModel.This?.MFirewallViewModel?.Invoker();
            }
        }

        /// <summary>
        /// Updates the entry from the blacklist
        /// </summary>
        /// <param name="entry"></param>
        public static void UpdateItem(FirewallEntry entry)
        {
            // Copies the three block flags onto every record whose trimmed path and name both
            // contain the given ones. The file is rewritten even when nothing matched, and no view
            // is refreshed.
            lock (_lock)
            {
                _blockedEntries = _blockedEntries ?? (JSONHelper.ReadFromJsonFile<List<FirewallEntry>>(StringConstants.FirewallBlockEntriesFileName) ?? new List<FirewallEntry>());

                for (int i = 0; i < _blockedEntries.Count; i++)
                {
                    FirewallEntry blockedEntry = _blockedEntries[i];
                    if (blockedEntry.EntryPath.Trim().Contains(entry.EntryPath.Trim()) && blockedEntry.Name.Trim().Contains(entry.Name.Trim()))
                    {
                        blockedEntry.BlockOnBoth = entry.BlockOnBoth;
                        blockedEntry.BlockOnName = entry.BlockOnName;
                        blockedEntry.BlockOnPath = entry.BlockOnPath;
                    }
                }

                JSONHelper.WriteToJsonFile(StringConstants.FirewallBlockEntriesFileName, _blockedEntries, false);
            }
        }

        /// <summary>
        /// Add a folder to the suspicious folders list
        /// </summary>
        /// <param name="folder"></param>
        public static void AddSuspiciousFolder(string folder)
        {
            // Appends without checking for duplicates or for existence. GetSuspiciousFolders later
            // drops folders that do not exist.
            lock (_suspiciousFoldersLock)
            {
                _suspiciousFolders = _suspiciousFolders ?? (JSONHelper.ReadFromJsonFile<List<string>>(StringConstants.FirewallSuspiciousFoldersFileName) ?? new List<string>());

                _suspiciousFolders.Add(folder);

                JSONHelper.WriteToJsonFile(StringConstants.FirewallSuspiciousFoldersFileName, _suspiciousFolders, false);

                DataViewModel.This?.MFirewallViewModel?.Invoker();
            }
        }

        /// <summary>
        /// Remove a folder from the suspicious folders list
        /// </summary>
        /// <param name="folder"></param>
        public static void RemoveSuspiciousFolder(string folder)
        {
            lock (_suspiciousFoldersLock)
            {
                _suspiciousFolders = _suspiciousFolders ?? (JSONHelper.ReadFromJsonFile<List<string>>(StringConstants.FirewallSuspiciousFoldersFileName) ?? new List<string>());

                // List.Remove drops only the first exact, case-sensitive match. Other copies stay
                // in the list.
                _suspiciousFolders.Remove(folder);

                JSONHelper.WriteToJsonFile(StringConstants.FirewallSuspiciousFoldersFileName, _suspiciousFolders, false);

                DataViewModel.This?.MFirewallViewModel?.Invoker();
            }
        }

        /// <summary>
        /// Reset the suspicious folders list to the default values
        /// </summary>
        public static void ResetSuspiciousFolders()
        {
            lock (_suspiciousFoldersLock)
            {
                _suspiciousFolders = _suspiciousFolders ?? (JSONHelper.ReadFromJsonFile<List<string>>(StringConstants.FirewallSuspiciousFoldersFileName) ?? new List<string>());

                // The defaults are rebuilt from the current user's folders and replace the list,
                // whatever it held before.
                _suspiciousFolders = GetDefaultSuspiciousFolders().ToList();

                JSONHelper.WriteToJsonFile(StringConstants.FirewallSuspiciousFoldersFileName, _suspiciousFolders, false);

                DataViewModel.This?.MFirewallViewModel?.Invoker();
            }
        }

        /// <summary>
        /// A changed registry value is not screened; the data view only reloads.
        /// </summary>
        private static void WatcherOnChangeRegistryItem(RegistrySystemWatcher registrysystemwatcher, string key, string value)
        {
            DataViewModel.Reload();
        }

        /// <summary>
        /// All three folder watchers use this handler for both changes and deletions.
        /// </summary>
        private static void WatcherEntryChanged(object sender, FileSystemEventArgs e)
        {
            DataViewModel.Reload();
        }

        private static void WatcherUserAutorun_Created(object sender, FileSystemEventArgs e)
        {
            NewFromFolder(e, AutorunType.UserAutorun);
        }

        private static void WatcherEntryCreated(object sender, FileSystemEventArgs e)
        {
            NewFromFolder(e, AutorunType.AllUsersAutorun);
        }

        private static void WatcherTaskSchedulerAutorunCreated(object sender, FileSystemEventArgs e)
        {
            NewFromFolder(e, AutorunType.TaskScheduler);
        }

        /// <summary>
        /// Handle a new file in a startup folder or the task scheduler folder
        /// </summary>
        /// <param name="e"></param>
        /// <param name="autorunType">Type of the watched location</param>
        private static void NewFromFolder(FileSystemEventArgs e, AutorunType autorunType)
        {
            // Handles only creations. A file that is already gone when the event is handled, such
            // as a short-lived temp file, is skipped, and so are directories.
            if (e.ChangeType != WatcherChangeTypes.Created ||
                !File.Exists(e.FullPath) ||
                File.GetAttributes(e.FullPath).HasFlag(FileAttributes.Directory)) return;

            OneResult<IAutostartEntry> res;
            if (autorunType == AutorunType.UserAutorun || autorunType == AutorunType.AllUsersAutorun)
            {
                res = AutostartFolderEntry.FromFile(e.FullPath, autorunType, true);
            }
            else if (autorunType == AutorunType.TaskScheduler)
            {
                res = TaskSchedulerEntry.FromFile(e.FullPath);
            }
            else
            {
                res = RegistryEntry.FromFile(e.FullPath);
            }

            // A null result, or one without an item, means the file did not parse as an autostart
            // entry and is ignored.
            if (res == null) return;

            if (res.HasItem)
            {
                OnNewEntry(res.Item);
            }
        }

        private static void Watcher_NewRegistryItem(RegistrySystemWatcher registrySystemWatcher, string key, string value)
        {
            // The watcher name was set from autorunType.ToString() in InitFirewall. It is parsed
            // back case-insensitively, so each value becomes a RegistryEntry of the location being
            // watched. A name that does not parse is ignored.
            if (registrySystemWatcher == null || string.IsNullOrEmpty(registrySystemWatcher.Name) || string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value)) return;

            if (Enum.TryParse(registrySystemWatcher.Name, true, out AutorunType at))
            {
                OnNewEntry(new RegistryEntry(at, true, key, value));
            }
        }

        /// <summary>
        /// Uses substring tests against a newly built firewall entry. The event counts as the
        /// program's own when its path and name are both contained in the task's path and name. An
        /// entry with empty name and path matches, because an empty string is contained in any
        /// string.
        /// </summary>
        private static bool IsFireWallSelfItem(IAutostartEntry entry)
        {
            IAutostartEntry selfEntry = GetFirewallEntry();

            return selfEntry.Path.Contains(entry.Path) && selfEntry.Name.Contains(entry.Name);
        }

        /// <summary>
        /// Checks in order: allow-list path, own task, the backup ignore list, then the self-adding
        /// ignore list. Only one one-shot record is used per call.
        /// </summary>
        private static bool IsIgnoreItem(IAutostartEntry entry)
        {
            lock (_lock)
            {
                GetFirewallEntry();

                // Unlike the edit methods, this test compares the stored path without trimming and
                // case-sensitively. A path saved in quotes does not match an unquoted entry path.
                foreach (var allowEntry in _allowEntries)
                {
                    if (allowEntry.EntryPath.Equals(entry.Path)) return true;
                }

                if (IsFireWallSelfItem(entry)) return true;

                // Removing the matched record makes the ignore one-shot. If Remove fails, the loop
                // continues with the next record.
                for (int i = 0; i < IgnoreForBackup.Count; i++)
                {
                    if (IgnoreForBackup[i].Path.Contains(entry.Path) && IgnoreForBackup[i].Name.Contains(entry.Name))
                    {
                        if (IgnoreForBackup.Remove(IgnoreForBackup[i]))
                        {
                            return true;
                        }
                    }
                }

                for (int i = 0; i < IgnoreForSelfAdding.Count; i++)
                {
                    if (IgnoreForSelfAdding[i].Path.Contains(entry.Path) && IgnoreForSelfAdding[i].Name.Contains(entry.Name))
                    {
                        if (IgnoreForSelfAdding.Remove(IgnoreForSelfAdding[i]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true on the first record whose flags match. Example: a record with Name "Foo",
        /// Path "C:\a.exe" and only BlockOnName set blocks "Foo" at D:\b.exe. A record with all
        /// three flags false never blocks. All comparisons are exact and case-sensitive.
        /// </summary>
        private static bool CheckBlock(IAutostartEntry autostartEntry)
        {
            foreach (var firewallEntry in _blockedEntries)
            {
                if ((firewallEntry.BlockOnBoth &&
                     firewallEntry.EntryPath.Equals(autostartEntry.Path) &&
                     firewallEntry.Name.Equals(autostartEntry.Name)) ||
                    (firewallEntry.BlockOnName && firewallEntry.Name.Equals(autostartEntry.Name)) ||
                    (firewallEntry.BlockOnPath && firewallEntry.EntryPath.Equals(autostartEntry.Path)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs the exception carried by a registry watcher's Error event.
        /// </summary>
        private static void Watcher_Error(object sender, ErrorEventArgs e)
        {
            _logger?.Error(e.GetException());
        }

        static bool Is64bit()
        {
            // A 260-character buffer holds the directory path. Any nonzero length means the call
            // succeeded, which it does only on 64-bit Windows.
            if ((GetSystemWow64Directory(new StringBuilder(260), 260)) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the defaults: local app data, Downloads, Recent and the Windows temp folder. Each
        /// has its own try, so one failure drops only that folder. If UserHelper returns two
        /// different non-empty names, each user folder is also added with the first name replaced
        /// by the second. For example, C:\Users\UserA\AppData\Local with UserB gives
        /// C:\Users\UserB\AppData\Local.
        /// </summary>
        private static IEnumerable<string> GetDefaultSuspiciousFolders()
        {
            List<string> folders = new List<string>();

            string defaultUserName = "";
            string loggedInUserName = "";
            bool multipleUsers = false;

            try
            {
                defaultUserName = UserHelper.GetUserName(true);
                loggedInUserName = UserHelper.GetLoggedInUserName(true);

                multipleUsers = !string.IsNullOrEmpty(defaultUserName) && !string.IsNullOrEmpty(loggedInUserName) && !defaultUserName.Equals(loggedInUserName);

                if (multipleUsers)
                {
                    AbstractApplication.Log?.Info("Adding additional default suspicious folders for " + loggedInUserName);
                }
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error("Error while retrieving current usernames", ex);
            }

            try
            {
                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                folders.Add(localAppDataPath);
                if (multipleUsers)
                {
                    // Replace changes every occurrence of the first name in the path, not only the
                    // user folder segment.
                    folders.Add(localAppDataPath.Replace(defaultUserName, loggedInUserName));
                }
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error("Error while adding SpecialFolder.LocalApplicationData folder", ex);
            }

            try
            {
                var downloadsPath = KnownFolderHelper.GetPath(KnownFolder.Downloads);
                folders.Add(downloadsPath);
                if (multipleUsers)
                {
                    folders.Add(downloadsPath.Replace(defaultUserName, loggedInUserName));
                }
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error("Error while adding Downloads folder", ex);
            }

            try
            {
                var recentPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                folders.Add(recentPath);
                if (multipleUsers)
                {
                    folders.Add(recentPath.Replace(defaultUserName, loggedInUserName));
                }
            }
            catch (Exception ex)
            {
                AbstractApplication.Log?.Error("Error while adding SpecialFolder.Recent folder", ex);
            }

            // Fixed folder, kept only if it exists on this machine.
            folders.Add(@"C:\Windows\Temp");

            // Where is lazy, so existence is checked when the caller enumerates the result. Both
            // callers call ToList at once.
            return folders.Where(x => Directory.Exists(x));
        }

        private static bool CheckForSuspiciousFolder(IAutostartEntry autostartEntry)
        {
            // Plain prefix test, case-sensitive, with no separator check. C:\Windows\Temp matches
            // C:\Windows\Temp\x.exe and also C:\Windows\TempFiles\y.exe. A path that starts with a
            // quote matches no folder.
            return _suspiciousFolders.Any(x => autostartEntry.Path.StartsWith(x));
        }
    }
}
