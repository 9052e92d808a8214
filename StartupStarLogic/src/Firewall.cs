/*
 * Watches the machine and user startup folders, a fixed set of registry run keys and the task
 * scheduler, and turns each newly detected autostart item into one decision path. Every detection,
 * from a watcher callback or from WarnNewEntry, first goes through IsBlocked, which deletes the
 * item when it matches the block list. It then goes through NewEntrySub, which drops it once if a
 * matching Ignore call was made and otherwise raises NewEntry. EnableDisableFirewall creates or
 * tears down all the watchers together. The ignore list is the state shared between callers and
 * watcher callbacks, and objectLock guards it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using log4net;
using RegistryUtils;
using StartupLogic;

namespace StartupStarLogic
{
    public partial class Firewall
    {
        /// <summary>
        /// Source of the block list read by IsBlocked; when it is null or its list is empty,
        /// nothing counts as blocked and nothing is deleted.
        /// </summary>
        private BlockLogic blockLogic;
        private ILog logger;
        /// <summary>
        /// Filled while enabling, with one watcher per registry key that could be opened; disabling
        /// stops each watcher and empties the list.
        /// </summary>
        private List<RegistrySystemWatcher> listRegistryWatcher = new List<RegistrySystemWatcher>();
        /// <summary>
        /// Backing delegate for NewEntry; the accessors swap it atomically and NewEntrySub reads it
        /// once into a local before invoking.
        /// </summary>
        private AutostartAdded added;
        private FileSystemWatcher folderWatcher;
        private FileSystemWatcher commonFolderWatcher;
        private TaskSchedulerWatcher taskWatcher;
        private bool enabled;
        /// <summary>
        /// One-shot suppressions: each item cancels exactly one later matching detection and is
        /// removed when it does; access is guarded by objectLock.
        /// </summary>
        private List<IgnoreItem> ignoreItems = new List<IgnoreItem>();
        /// <summary>
        /// Guards ignoreItems, because Ignore runs on the caller's thread while detections arrive
        /// on watcher threads.
        /// </summary>
        private object objectLock = new object();

        public Firewall(BlockLogic blockLogic, ILog logger)
        {
            this.blockLogic = blockLogic;
            this.logger = logger;
        }


        /// <summary>
        /// Lock-free add and remove: combine or remove against a snapshot, then publish only if the
        /// field still holds that snapshot, otherwise retry with the newer value, so concurrent
        /// subscribers are never lost.
        /// </summary>
        public event AutostartAdded NewEntry
        {
            add
            {
                AutostartAdded observed = this.added;
                AutostartAdded expected;
                do
                {
                    expected = observed;
                    AutostartAdded updated = (AutostartAdded)Delegate.Combine(expected, value);
                    observed = global::System.Threading.Interlocked.CompareExchange<AutostartAdded>(ref this.added, updated, expected);
                }
                while ((object)observed != expected);
            }
            remove
            {
                AutostartAdded observed = this.added;
                AutostartAdded expected;
                do
                {
                    expected = observed;
                    AutostartAdded updated = (AutostartAdded)Delegate.Remove(expected, value);
                    observed = global::System.Threading.Interlocked.CompareExchange<AutostartAdded>(ref this.added, updated, expected);
                }
                while ((object)observed != expected);
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this.enabled;
            }
        }

        /// <summary>
        /// Central notification step. Callers in this file pass the result of IsBlocked as the
        /// flag, so handlers learn whether the item was just deleted.
        /// </summary>
        private void NewEntrySub(AutostartEntry entry, bool firewallIsEnabled)
        {
            lock (this.objectLock)
            {
                // The location is derived from the entry's runtime type because IgnoreItem
                // matching needs it; any other subclass stays Unknown and can only match an ignore
                // item registered with Unknown.
                Location location = Location.Unknown;
                if (entry is AutostartFolderEntry)
                {
                    location = Location.Folder;
                }
                else if (entry is RegistryEntry)
                {
                    location = Location.Registry;
                }
                else if (entry is TaskSchedulerEntry)
                {
                    location = Location.Taskscheduler;
                }
                IgnoreItem ignoreItem = this.ignoreItems.Find((IgnoreItem item) => item.EqualsAutostart(entry, location));
                if (ignoreItem != null)
                {
                    // Consuming the item means suppression is single-use. Example: Ignore is
                    // called once, then two matching entries appear; the first is dropped and the
                    // second is reported.
                    this.ignoreItems.Remove(ignoreItem);
                    return;
                }
            }
            // The lock is already released here, so slow handlers don't hold up Ignore on other
            // threads; the local copy keeps a concurrent unsubscribe from nulling the delegate
            // between the check and the call.
            var handler = this.added;
            if (handler != null)
            {
                handler(entry, firewallIsEnabled);
            }
        }

        /// <summary>
        /// Lets the application announce a change it is about to make itself, so the watcher's
        /// detection of it is not reported; a null or empty path registers nothing.
        /// </summary>
        public void Ignore(string path, string parameter, Location location)
        {
            if (!String.IsNullOrEmpty(path))
            {
                lock (this.objectLock)
                {
                    this.ignoreItems.Add(new IgnoreItem(path, parameter, location));
                }
            }
        }


        /// <summary>
        /// Enabling sets up each source in its own try block, so a failure on one folder or key is
        /// logged and the remaining sources are still watched. Disabling stops and unsubscribes
        /// whatever is currently referenced. The enabled flag is written last in both cases.
        /// </summary>
        public void EnableDisableFirewall(bool enable)
        {
            if (enable)
            {
                // The path from AutostartEntry is preferred; if that directory doesn't exist, the
                // CommonStartup special folder is used instead.
                string folderMachine = AutostartEntry.FolderPathOfItem(AutorunType.CommonStartup, true);
                try
                {
                    if (Directory.Exists(folderMachine))
                    {
                        this.folderWatcher = new FileSystemWatcher(folderMachine);
                        // Files appearing here are classified as CommonStartup by OnCreate.
                        this.folderWatcher.Created += this.OnCreate;
                        this.folderWatcher.EnableRaisingEvents = true;
                    }
                    else
                    {
                        string folder = global::System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                        if (Directory.Exists(folder))
                        {
                            this.folderWatcher = new FileSystemWatcher(folder);
                            this.folderWatcher.Created += this.OnCreate;
                            this.folderWatcher.EnableRaisingEvents = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex);
                }
                try
                {
                    // Files appearing in this watcher's folder are classified as Startup by
                    // OnUserFolder; if the path doesn't exist, the fallback below watches the
                    // CommonStartup special folder.
                    string folderUser = AutostartEntry.FolderPathOfItem(AutorunType.Startup, true);
                    if (Directory.Exists(folderUser))
                    {
                        this.commonFolderWatcher = new FileSystemWatcher(folderUser);
                        this.commonFolderWatcher.Created += this.OnUserFolder;
                        this.commonFolderWatcher.EnableRaisingEvents = true;
                    }
                    else
                    {
                        string folder = global::System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup);
                        if (Directory.Exists(folder))
                        {
                            this.commonFolderWatcher = new FileSystemWatcher(folder);
                            this.commonFolderWatcher.Created += this.OnUserFolder;
                            this.commonFolderWatcher.EnableRaisingEvents = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger.Error(ex);
                }
                

                // Keys watched on every system; each watcher's name is the enum name, which
                // NewEntrySub parses back into the AutorunType.
                AutorunType[] types = new[] { AutorunType.Wow6432RunMachine, AutorunType.Wow6432RunMachineDisabled, AutorunType.Wow6432RunUser, AutorunType.Wow6432RunUserDisabled, AutorunType.Wow6432RunOnceMachine, AutorunType.RunMachine, AutorunType.RunOnceMachine };

                foreach (var item in types)
                {
                    try
                    {
                        string path = AutostartEntry.RegistryPathOfItem(item, true);
                        RegistryKey root = AutostartEntry.RootKeyOfItem(item);
                        // OpenSubKey returns null for an absent key; that key is then skipped
                        // without logging anything.
                        RegistryKey rk = root.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                        if (rk != null)
                        {
                            // The name passed here must stay the AutorunType's ToString, otherwise
                            // Enum.TryParse in the registry callback fails and every change from
                            // this key is discarded.
                            RegistrySystemWatcher watcher = new RegistrySystemWatcher(rk, item.ToString());
                            watcher.Error += this.OnError;
                            watcher.NewRegistryItem += this.NewEntrySub;
                            watcher.Start();
                            this.listRegistryWatcher.Add(watcher);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex);
                    }
                }

                // These two user run keys get watchers only on 64-bit Windows.
                if (AbCommons.Helper.WindowsVersionHelper.is64bit())
                {
                    AutorunType[] types64 = new[] { AutorunType.RunUser, AutorunType.RunUserDisabled };

                    foreach (var item in types64)
                    {
                        try
                        {
                            string path = AutostartEntry.RegistryPathOfItem(item, true);
                            RegistryKey root = AutostartEntry.RootKeyOfItem(item);
                            RegistryKey rk = root.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                            if (rk != null)
                            {
                                RegistrySystemWatcher watcher = new RegistrySystemWatcher(rk, item.ToString());
                                watcher.Error += this.OnError;
                                watcher.NewRegistryItem += this.NewEntrySub;
                                watcher.Start();
                                this.listRegistryWatcher.Add(watcher);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.logger.Error(ex);
                        }
                    }
                }

                AutorunType[] typeswindows = new[] { AutorunType.RunServices, AutorunType.RunServicesOnce };

                foreach (var item in typeswindows)
                {
                    try
                    {
                        string path = AutostartEntry.RegistryPathOfItem(item, true);
                        RegistryKey root = AutostartEntry.RootKeyOfItem(item);
                        RegistryKey rk = root.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree);
                        if (rk != null)
                        {
                            RegistrySystemWatcher watcher = new RegistrySystemWatcher(rk, item.ToString());
                            watcher.Error += this.OnError;
                            watcher.NewRegistryItem += this.NewEntrySub;
                            watcher.Start();
                            this.listRegistryWatcher.Add(watcher);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.logger.Error(ex);
                    }
                }

                // This runs outside any try block, so an exception here leaves the method before
                // enabled is updated, while the folder and registry watchers created above stay
                // active.
                this.taskWatcher = new TaskSchedulerWatcher();
                this.taskWatcher.NewEntry += this.OnTaskAdd;
                this.taskWatcher.Start();
            }
            else
            {
                if (this.folderWatcher != null)
                {
                    // Events are switched off before the handler is detached and the reference
                    // dropped, so no new Created callbacks are dispatched after disabling.
                    this.folderWatcher.EnableRaisingEvents = false;
                    this.folderWatcher.Created -= this.OnCreate;
                    this.folderWatcher = null;
                }
                if (this.commonFolderWatcher != null)
                {
                    this.commonFolderWatcher.EnableRaisingEvents = false;
                    this.commonFolderWatcher.Created -= this.OnUserFolder;
                    this.commonFolderWatcher = null;
                }
                if (this.listRegistryWatcher != null && this.listRegistryWatcher.Count > 0)
                {
                    foreach (var item in this.listRegistryWatcher)
                    {
                        item.Stop();
                        item.Error -= this.OnError;
                        item.NewRegistryItem -= this.NewEntrySub;
                    }
                    // Cleared so that the next enable starts from an empty list instead of
                    // stopping old watchers twice.
                    this.listRegistryWatcher.Clear();
                }
                if (this.taskWatcher != null)
                {
                    this.taskWatcher.Stop();
                    this.taskWatcher.NewEntry -= this.OnTaskAdd;
                    this.taskWatcher = null;
                }
            }
            this.enabled = enable;
        }

        /// <summary>
        /// The flag reported by the task watcher is ignored; blocking is recomputed here so every
        /// source follows the same rule.
        /// </summary>
        private void OnTaskAdd(AutostartEntry entry, bool reportedBlocked)
        {
            if (entry != null)
            {
                bool blocked = this.IsBlocked(entry);
                this.NewEntrySub(entry, blocked);
            }
        }

        /// <summary>
        /// Registry callback. A missing watcher name, path or value line drops the event silently,
        /// as does a watcher name that doesn't parse (case-insensitively) as an AutorunType.
        /// </summary>
        private void NewEntrySub(RegistrySystemWatcher watcher, string path, string line)
        {
            if (watcher == null || String.IsNullOrEmpty(watcher.Name))
            {
                return;
            }
            if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(line))
            {
                return;
            }

            AutorunType type;
            bool ok = Enum.TryParse(watcher.Name, true, out type);
            if (ok)
            {
                RegistryEntry entry = new RegistryEntry(type, true, path, line);
                bool blocked = this.IsBlocked(entry);
                this.NewEntrySub(entry, blocked);
            }
        }

        /// <summary>
        /// Registry watcher failures are only logged; the watcher stays in the list and disabling
        /// still stops it.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            if (this.logger != null)
            {
                this.logger.Error(e.GetException());
            }
        }

        /// <summary>
        /// Entry point for items found outside the watchers, run through the same block-then-notify
        /// path.
        /// </summary>
        public void WarnNewEntry(AutostartEntry entry)
        {
            if (entry != null)
            {
                bool blocked = this.IsBlocked(entry);
                this.NewEntrySub(entry, blocked);
            }
        }

        /// <summary>
        /// FileSystemWatcher raises Created on a pool thread. The existence check skips files
        /// already gone by the time the handler runs, and directories are never turned into
        /// entries.
        /// </summary>
        private void OnUserFolder(object sender, FileSystemEventArgs e)
        {
            string fullName = e.FullPath;
            if (File.Exists(fullName))
            {
                FileAttributes attributes = File.GetAttributes(fullName);
                if ((attributes & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    AutostartEntry entry = this.CreateItem(fullName, AutorunType.Startup);
                    if (entry != null)
                    {
                        bool blocked = this.IsBlocked(entry);
                        this.NewEntrySub(entry, blocked);
                    }
                }
            }
        }

        private void OnCreate(object sender, FileSystemEventArgs e)
        {
            string fullName = e.FullPath;
            if (File.Exists(fullName))
            {
                FileAttributes attributes = File.GetAttributes(fullName);
                if ((attributes & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    AutostartEntry entry = this.CreateItem(fullName, AutorunType.CommonStartup);
                    if (entry != null)
                    {
                        bool blocked = this.IsBlocked(entry);
                        this.NewEntrySub(entry, blocked);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the entry matched the block list and was deleted. An exact match
        /// is tried first, then a match that ignores the path. An IOException on delete gets one
        /// retry after 1 second; if the retry also fails, the item is reported as not blocked.
        /// Other exceptions from the first delete propagate to the caller.
        /// </summary>
        private bool IsBlocked(AutostartEntry entry)
        {
            if (this.blockLogic != null && this.blockLogic.BlockedItems != null && this.blockLogic.BlockedItems.Count > 0)
            {
                // Working on a copy keeps the Find calls unaffected if the block list changes
                // while a watcher thread is searching it.
                List<BlockEntry> list = new List<BlockEntry>(this.blockLogic.BlockedItems);
                if (list.Count > 0)
                {
                    BlockEntry blockEntry = null;
                    blockEntry = list.Find((BlockEntry be) => be.Equals(entry));
                    if (blockEntry == null)
                    {
                        blockEntry = list.Find((BlockEntry be) => be.EqualsIgnorePath(entry));
                    }
                    if (blockEntry != null)
                    {
                        try
                        {
                            entry.Delete();
                        }
                        catch (IOException)
                        {
                            try
                            {
                                System.Threading.Thread.Sleep(1000);
                                entry.Delete();
                            }
                            catch (Exception)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a folder entry for a new startup-folder file, or returns null for an empty name
        /// or desktop.ini. The display name drops the extension plus one trailing .exe, so
        /// "tool.exe.lnk" becomes "tool". A .lnk file is resolved to its target and arguments. Any
        /// other file, or a shortcut that fails to load, uses the file itself as the path, with
        /// empty arguments and the last constructor flag set to true.
        /// </summary>
        private AutostartEntry CreateItem(string fullName, AutorunType type)
        {
            AutostartFolderEntry entry = null;
            if (String.IsNullOrEmpty(fullName))
            {
                if (this.logger != null)
                {
                    this.logger.Error("Filename of Item is empty");
                }
                return null;
            }
            string filename = Path.GetFileName(fullName);
            if (!String.IsNullOrEmpty(filename))
            {
                // Comparing both sides in upper case makes the desktop.ini check case-insensitive.
                if (filename.ToUpper() != "desktop.ini".ToUpper())
                {
                    string filenameExtCut = Path.GetFileNameWithoutExtension(fullName);
                    if (String.IsNullOrEmpty(filenameExtCut))
                    {
                        filenameExtCut = String.Empty;
                    }
                    else
                    {
                        if (filenameExtCut.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                        {
                            filenameExtCut = filenameExtCut.Substring(0, filenameExtCut.Length - 4);
                        }
                    }

                    string ext = Path.GetExtension(fullName);
                    if (!String.IsNullOrEmpty(ext) && ext.Equals(".lnk", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            Shortcut sc = new Shortcut();
                            sc.Load(fullName);
                            // A shortcut that loads with an empty target gets one more load after
                            // 1 second; if the target is still empty, the entry is built with that
                            // empty path.
                            if (String.IsNullOrEmpty(sc.Path))
                            {
                                System.Threading.Thread.Sleep(1000);
                                sc.Load(fullName);
                            }

                            entry = new AutostartFolderEntry(type, true, filenameExtCut, sc.Path, sc.Arguments, fullName, false);
                        }
                        catch (Exception ex)
                        {
                            if (this.logger != null)
                            {
                                this.logger.Error(ex);
                            }
                            entry = new AutostartFolderEntry(type, true, filenameExtCut, fullName, String.Empty, fullName, true);
                        }
                    }
                    else
                    {
                        entry = new AutostartFolderEntry(type, true, filenameExtCut, fullName, String.Empty, fullName, true);
                    }
                }
            }
            return entry;
        }

        private sealed partial class IgnoreItem
        {
            private string path;
            private string parameter;
            private Location location;

            public IgnoreItem(string path, string parameter, Location location)
            {
                SetPath(path);
                SetParameter(parameter);
                SetLocation(location);
            }
        }
    }
}
