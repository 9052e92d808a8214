/*
 * Gathers the programs that start automatically with Windows from three sources: startup folders,
 * registry keys and the Task Scheduler. GetStartupEntries runs each source in its own try block,
 * so a source that throws is logged and the other sources still contribute. The registry and
 * folder scans walk each autorun type twice, first with the administrator-shared flag true and
 * then false. In the second pass, an entry equal to one already listed is not added; instead its
 * Delete method is called. The Task Scheduler walk runs only on Vista or later, recurses from the
 * root folder, and keeps tasks that have a boot or logon trigger and an exec action. The static
 * Logger is shared by every registry and folder method, and a null Logger means caught exceptions
 * leave no trace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using TaskScheduler;
using log4net;

namespace StartupLogic
{
    public class AutostartLogic
    {
        #region Public Members
        
        /// <summary>
        /// Set from outside before scanning. While it is null, every catch block that checks it
        /// drops the exception silently. The two Task Scheduler methods do not use it: one writes
        /// to the console and the other discards exceptions.
        /// </summary>
        public static ILog Logger = null;

        /// <summary>The running program's own name: its shortcut in a startup folder is not listed.</summary>
        private static readonly string OwnName = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty;

        #endregion

        #region Collections Members

        /// <summary>
        /// Read by GetStartupRegistryEntriesBasic on every machine. Each value under each type's
        /// key becomes one entry.
        /// </summary>
        private static readonly AutorunType[] m_aAutostartTypesRegistryBasic = new AutorunType[]
        {
            AutorunType.LocalRun,
            AutorunType.LocalRunOnce,
            AutorunType.LocalRunOnceEx,
            AutorunType.LocalServices,
            AutorunType.LocalServicesOnce,
            AutorunType.UserRun,
            AutorunType.UserRunOnce
        };
        /// <summary>
        /// Read with the same routine as the basic types, but only when
        /// WindowsVersionHelper.is64bit() returns true.
        /// </summary>
        private static readonly AutorunType[] m_aAutostartTypesRegistryWow6432 = new AutorunType[]
        {
            AutorunType.LocalRunWow6432,
            AutorunType.LocalRunOnceWow6432
        };
        /// <summary>
        /// Read on every machine with the basic routine, so each value under these keys becomes one
        /// entry.
        /// </summary>
        private static readonly AutorunType[] m_aAutostartTypesRegistryPolicies = new AutorunType[]
        {
            AutorunType.LocalPolicies,
            AutorunType.UserPolicies
        };
        /// <summary>
        /// Handled by GetStartupRegistryEntriesSpecial. That method reads one named value per key
        /// and splits it on spaces, instead of listing every value of the key.
        /// </summary>
        private static readonly AutorunType[] m_aAutostartTypesRegistrySpecial = new AutorunType[]
        {
            AutorunType.LocalSpecialLoad,
            AutorunType.LocalSpecialRun,
            AutorunType.UserSpecialLoad,
            AutorunType.UserSpecialRun
        };
        /// <summary>
        /// The two startup-folder types. GetStartupFolderEntryList visits each of them once per
        /// administrator-shared flag.
        /// </summary>
        private static readonly AutorunType[] m_aAutostartTypesFolder = new AutorunType[]
        {
            AutorunType.AllUsersAutorun,
            AutorunType.UserAutorun
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public AutostartLogic()
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a list of all entries found in all catagories
        /// </summary>
        /// <returns></returns>
        public static List<AutostartEntry> GetStartupEntries()
        {
            // Results are appended in a fixed order: folder entries, then registry entries, then
            // task entries. AddRange runs only after a source returns, so a source that throws
            // contributes nothing, while entries from the sources before it stay in the list.
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            // get folder entries
            try
            {
                configEntryList.AddRange(AutostartLogic.GetStartupFolderEntries());
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.Error(ex);
            }

            // get registry entries
            try
            {
                configEntryList.AddRange(AutostartLogic.GetStartupRegistryEntries());
            }
            catch(Exception ex)
            {
                if (Logger != null)
                    Logger.Error(ex);
            }

            // get task scheduler entries
            try
            {
                configEntryList.AddRange(AutostartLogic.GetStartupTaskSchedulerEntries());
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.Error(ex);
            }

            return configEntryList;
        }

        /// <summary>
        /// Returns a list of all registry entries
        /// </summary>
        /// <returns></returns>
        public static List<AutostartEntry> GetStartupRegistryEntries()
        {
            // Each registry group is read by a separate call that builds its own list. The
            // duplicate check inside one call therefore never compares entries across groups; a
            // basic entry and a policies entry that are equal are both kept.
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            // get basic registry entries for x86 and x64
            try
            {
                configEntryList.AddRange(
                    AutostartLogic.GetStartupRegistryEntriesBasic(
                    AutostartLogic.m_aAutostartTypesRegistryBasic));
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.Error(ex);
            }

            // get wow 6432 registry entries for x64
            if (AbCommons.Helper.WindowsVersionHelper.is64bit())
            {
                try
                {
                    // Without a 64-bit result this group is skipped, and the list holds only the
                    // basic, policies and special groups.
                    configEntryList.AddRange(
                        AutostartLogic.GetStartupRegistryEntriesBasic(
                        AutostartLogic.m_aAutostartTypesRegistryWow6432));
                }
                catch (Exception ex)
                {
                    if (Logger != null)
                        Logger.Error(ex);
                }
            }

            // get policies registry entries for x86 and x64
            try
            {
                configEntryList.AddRange(
                    AutostartLogic.GetStartupRegistryEntriesBasic(
                    AutostartLogic.m_aAutostartTypesRegistryPolicies));
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.Error(ex);
            }

            // get special registry entries for x86 und x64
            try
            {
                // The special group goes last and has its own try block, so a failure here keeps
                // everything gathered above.
                configEntryList.AddRange(AutostartLogic.GetStartupRegistryEntriesSpecial());
            }
            catch (Exception ex)
            {
                if (Logger != null)
                    Logger.Error(ex);
            }

            return configEntryList;
        }

        /// <summary>
        /// Returns a list of all folder entries
        /// </summary>
        /// <returns></returns>
        public static List<AutostartEntry> GetStartupFolderEntries()
        {
            // A plain pass-through to the folder scan. Unlike the registry path, exceptions from
            // individual folders and files are caught inside the scan itself.
            return AutostartLogic.GetStartupFolderEntryList();
        }

        /// <summary>
        /// Returns a list of all task scheduler entries
        /// </summary>
        /// <returns></returns>
        public static List<AutostartEntry> GetStartupTaskSchedulerEntries()
        {
            // ITaskService and the other Task Scheduler 2.0 interfaces used below exist only from
            // Vista on. Older systems get an empty list, and the scheduler is not touched.
            if (AbCommons.Helper.WindowsVersionHelper.Version >= AbCommons.Helper.WindowsVersion.WindowsVista)
            {            
                return AutostartLogic.GetStartupTaskSchedulerEntryList();                
            }
            else
            {
                return new List<AutostartEntry>();
            }            
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns a list of basic registry entries
        /// </summary>
        /// <param name="autorunTypes"></param>
        /// <returns></returns>
        private static List<AutostartEntry> GetStartupRegistryEntriesBasic(AutorunType[] autorunTypes)
        {
            // The list is local to this call. Duplicate detection and deletion cover only the
            // types passed in through autorunTypes.
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            // taking registry information
            // iterate trough all data
            // if the registry information is fine then add an entry to the config entry list
            // if not delete the existing entry

            bool[] aAdministratorShared = new bool[]
            {
                true,
                false
            };

            // The order true, then false matters. Shared entries are listed first, so when the
            // per-user pass meets an equal entry, the per-user copy is the one deleted.
            foreach (bool bAdministratorShared in aAdministratorShared)
            {
                foreach (AutorunType autorunType in autorunTypes)
                {
                    try
                    {
                        // The subkey path depends on both the type and the shared flag, while the
                        // root hive depends only on the type. The same type can therefore map to
                        // different keys in the two passes.
                        string registryPath = AutostartEntry.RegistryPathOfItem(autorunType, bAdministratorShared);
                        RegistryKey registryKey = AutostartEntry.RootKeyOfItem(autorunType);

                        // The key is opened for reading only. OpenSubKey returns null when the key
                        // does not exist, and that type is then skipped for this pass.
                        RegistryKey startupRegistryKey = registryKey.OpenSubKey(registryPath,
                                RegistryKeyPermissionCheck.ReadSubTree);

                        if (startupRegistryKey == null)
                        {
                            continue;
                        }

                        // The list can include an empty name for the key's default value. The
                        // empty-name check below leaves that value out.
                        string[] aRegistryEntries = startupRegistryKey.GetValueNames();

                        foreach (string value in aRegistryEntries)
                        {
                            // Each value has its own try block, so one unreadable value is logged
                            // and the remaining values of the key are still read.
                            try
                            {
                                string path = null;

                                // take path value
                                object data = startupRegistryKey.GetValue(value);

                                // String data is used as it is. Other kinds are turned into text
                                // with ToString; for example, DWORD data 1 becomes the path "1".
                                if (data is string)
                                {
                                    path = (data as string);
                                }
                                else
                                {
                                    path = data.ToString();
                                }

                                //if one of the two values is empty or null then continue with the next entry
                                if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(path))
                                {
                                    continue;
                                }

                                RegistryEntry pEntry = new RegistryEntry(
                                    autorunType,
                                    bAdministratorShared,
                                    value,
                                    path);

                                // Contains relies on the entry type's equality. An equal entry can
                                // only be present from the shared pass or from an earlier type in
                                // this call. In the per-user pass it is deleted and not listed; in
                                // the shared pass duplicates are simply added.
                                if (!bAdministratorShared && configEntryList.Contains(pEntry))
                                {
                                    pEntry.Delete();
                                    continue;
                                }
                                else
                                {
                                    configEntryList.Add(pEntry);
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Logger != null)
                                    Logger.Error(ex);
                            }

                        }
                        // The key is closed only after all of its values have been processed.
                        startupRegistryKey.Close();
                    }
                    catch (Exception ex)
                    {
                        if (Logger != null)
                            Logger.Error(ex);
                    }
                }
            }

            return configEntryList;
        }

        /// <summary>
        /// Scans the startup folders and builds one entry per file. Files with a .lnk extension are
        /// resolved to their target; every other file is listed as its own target.
        /// </summary>
        private static List<AutostartEntry> GetStartupFolderEntryList()
        {
            // constructing an empty config entries list
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            // taking helper informations
            // itarating trough the directories
            // iterate trough the files in the directories
            // if its a lnk file or shorturl file
            // create an config autostart entry with the path in it
            // if its none of those the mark it as an command line entry

            bool[] aAdministratorShared = new bool[]
            {
                true,
                false
            };

            // Same two-pass order as the registry scan, so per-user files equal to shared ones are
            // the ones deleted.
            foreach (bool bAdministratorShared in aAdministratorShared)
            {
                foreach (AutorunType autorunType in AutostartLogic.m_aAutostartTypesFolder)
                {
                    try
                    {
                        // The path depends on the type and the shared flag. A type that yields no
                        // path, or a folder that does not exist, is skipped quietly.
                        string folderPath = AutostartEntry.FolderPathOfItem(
                            autorunType,
                            bAdministratorShared);

                        // if folder path is invalid then continue with the next folder
                        if (string.IsNullOrEmpty(folderPath) || !Directory.Exists(folderPath))
                        {
                            continue;
                        }

                        // create list of found files
                        string[] aFoundFiles = Directory.GetFiles(folderPath);

                        // iterate trough found files
                        foreach (string fullPath in aFoundFiles)
                        {
                            // Each file has its own try block, so a failing file is logged and the
                            // folder scan continues.
                            try
                            {
                                // A file whose name without its extension matches the entry
                                // assembly name is left out, ignoring case. For example, an entry
                                // assembly named "MyApp" hides "myapp.lnk".
                                string fileName = Path.GetFileName(fullPath);

                                // removing informations about this program from the logic
                                if (!string.IsNullOrEmpty(fileName)
                                    && !string.Equals(Path.GetFileNameWithoutExtension(fileName), OwnName, StringComparison.OrdinalIgnoreCase))
                                {

                                    // Only the last extension is stripped here. A name like
                                    // "Tool.lnk.lnk" becomes "Tool.lnk", and the check below trims
                                    // the trailing four characters (".lnk") to give "Tool".
                                    string lnkName = Path.GetFileNameWithoutExtension(fullPath);
                                    // A file named only ".lnk" yields an empty name here, and it
                                    // is still listed under that empty name.
                                    if (string.IsNullOrEmpty(lnkName))
                                    {
                                        lnkName = string.Empty;
                                    }
                                    else if (lnkName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        lnkName = lnkName.Substring(0, lnkName.Length - 4);
                                    }

                                    // Only a .lnk extension, checked without regard to case, leads
                                    // to shortcut loading. Everything else takes the fallback
                                    // branch.
                                    string extension = Path.GetExtension(fullPath);

                                    AutostartFolderEntry newEntry = null;

                                    if (!string.IsNullOrEmpty(extension)
                                        && extension.Equals(@".lnk", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        try
                                        {
                                            // On success, the entry's target and arguments come
                                            // from the shortcut and the final flag is false. Both
                                            // fallback branches pass true together with the file's
                                            // own path.
                                            Shortcut shortcut = new Shortcut();
                                            shortcut.Load(fullPath);

                                            newEntry = new AutostartFolderEntry(
                                                autorunType,
                                                bAdministratorShared,
                                                lnkName,
                                                shortcut.Path,
                                                shortcut.Arguments,
                                                fullPath,
                                                false);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A shortcut that cannot be loaded is logged and still
                                            // listed, with the .lnk file itself as its target and
                                            // no arguments.
                                            if (Logger != null)
                                                Logger.Error(ex);

                                            newEntry = new AutostartFolderEntry(
                                                autorunType,
                                                bAdministratorShared,
                                                lnkName,
                                                fullPath,
                                                string.Empty,
                                                fullPath,
                                                true);
                                        }
                                    }
                                    else
                                    {
                                        // Files such as .url or .bat are listed with their own
                                        // full path as the target and no arguments.
                                        newEntry = new AutostartFolderEntry(
                                            autorunType,
                                            bAdministratorShared,
                                            lnkName,
                                            fullPath,
                                            string.Empty,
                                            fullPath,
                                            true);
                                    }

                                    if (newEntry != null)
                                    {
                                        // Same rule as the registry scan: in the per-user pass an
                                        // equal entry already listed causes this entry's Delete
                                        // call instead of a second listing.
                                        if (!bAdministratorShared && configEntryList.Contains(newEntry))
                                        {
                                            newEntry.Delete();
                                            continue;
                                        }
                                        else
                                        {
                                            configEntryList.Add(newEntry);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches failures for a single file, for example an error while
                                // building or deleting its entry.
                                if (Logger != null)
                                    Logger.Error(ex);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Catches failures for a whole folder, for example when listing its files
                        // throws, so the other folder types are still scanned.
                        if (Logger != null)
                            Logger.Error(ex);
                    }
                }
            }

            return configEntryList;
        }

        /// <summary>
        /// Reads keys that hold one space-separated value instead of one value per program. Each
        /// word becomes an entry whose name and path are both that word.
        /// </summary>
        private static List<AutostartEntry> GetStartupRegistryEntriesSpecial()
        {
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            // taking registry information
            // iterate trough all data
            // if the registry information is fine then add an entry to the config entry list
            // if not delete the existing entry

            bool[] aAdministratorShared = new bool[]
            {
                true,
                false
            };

            foreach (bool bAdministratorShared in aAdministratorShared)
            {
                foreach (AutorunType autorunType in AutostartLogic.m_aAutostartTypesRegistrySpecial)
                {
                    try
                    {
                        // As in the basic scan, the path varies with the type and the shared flag,
                        // and the hive varies with the type.
                        string registryPath = AutostartEntry.RegistryPathOfItem(autorunType, bAdministratorShared);
                        RegistryKey registryKey = AutostartEntry.RootKeyOfItem(autorunType);

                        RegistryKey startupRegistryKey = registryKey.OpenSubKey(registryPath,
                                RegistryKeyPermissionCheck.ReadSubTree);

                        if (startupRegistryKey == null)
                        {
                            continue;
                        }

                        // The value name comes from RegistryValueOfItem for the type. Data that is
                        // not a string turns into null through the as-cast and is skipped by the
                        // empty check below.
                        string name = startupRegistryKey.GetValue(
                            AutostartEntry.RegistryValueOfItem(autorunType))
                            as string;
                        // The key is closed as soon as the single value has been read, before any
                        // entry is built.
                        startupRegistryKey.Close();

                        if (string.IsNullOrEmpty(name))
                        {
                            continue;
                        }

                        // Splitting is on single spaces. "a.exe b.exe" gives two entries, while
                        // two spaces in a row give an empty string that also becomes an entry.
                        string[] aFileNames = name.Split(' ');

                        if (aFileNames.Length > 0)
                        {
                            foreach (string fileName in aFileNames)
                            {
                                RegistryEntry newEntry = new RegistryEntry(
                                    autorunType,
                                    bAdministratorShared,
                                    fileName,
                                    fileName);

                                // Same dedupe rule as the other scans. With no continue, the else
                                // branch alone keeps the duplicate out of the list.
                                if (!bAdministratorShared && configEntryList.Contains(newEntry))
                                {
                                    newEntry.Delete();
                                }
                                else
                                {
                                    configEntryList.Add(newEntry);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Logger != null)
                            Logger.Error(ex);
                    }
                }
            }

            return configEntryList;
        }

        /// <summary>
        /// Collects tasks from one folder and then recurses into its subfolders depth-first. A
        /// folder's own tasks come before the tasks of its subfolders.
        /// </summary>
        private static List<AutostartEntry> GetStartupTaskSchedulerEntryList(ITaskFolder folder)
        {
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            try
            {
                if (folder != null)
                {
                    // The hidden flag makes the collection include tasks marked hidden as well as
                    // visible ones.
                    IRegisteredTaskCollection collection = folder.GetTasks(
                        (int)_TASK_ENUM_FLAGS.TASK_ENUM_HIDDEN);

                    foreach (object item in collection)
                    {
                        // Items that are not IRegisteredTask are skipped without an error.
                        var task = item as IRegisteredTask;
                        if (task != null)
                        {
                            string taskName = task.Name;
                            bool taskEnabled = task.Enabled;

                            ITaskDefinition taskDef = task.Definition;

                            IActionCollection actionCollection = taskDef.Actions;
                            ITriggerCollection triggerCollection = taskDef.Triggers;

                            // These four locals carry state across the trigger loop and decide
                            // which trigger describes the task.
                            bool isEnabled = false;

                            TaskScheduler._TASK_TRIGGER_TYPE2? triggerType = null;

                            bool hasTimeDelay = false;
                            String timeDelay = null;

                            // Only boot and logon triggers count; other types are ignored. An
                            // enabled boot trigger wins and stops the scan. A logon trigger sets
                            // the type only while no enabled trigger has been found, and its own
                            // Enabled state becomes isEnabled. For example, [logon disabled, boot
                            // enabled] ends as Boot and enabled. [logon enabled, boot disabled]
                            // ends as Logon and enabled, because the disabled boot trigger does
                            // not override an enabled one.
                            if (triggerCollection != null && triggerCollection.Count > 0)
                            {
                                foreach (ITrigger trigger in triggerCollection)
                                {
                                    if(trigger.Type == TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT)
                                    {
                                        IBootTrigger bootTrigger = trigger as IBootTrigger;

                                        // The delay is taken from any boot or logon trigger with a
                                        // non-empty delay seen before the loop stops. The last
                                        // such trigger wins, even if it is not the trigger whose
                                        // type was chosen.
                                        if(bootTrigger != null && !string.IsNullOrEmpty(bootTrigger.Delay))
                                        {
                                            hasTimeDelay = true;
                                            timeDelay = bootTrigger.Delay;
                                        }

                                        if(trigger.Enabled)
                                        {
                                            triggerType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT;
                                            isEnabled = true;
                                            break;
                                        }
                                        else if(!isEnabled)
                                        {
                                            triggerType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT;
                                        }
                                    }
                                    else if(trigger.Type == TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON)
                                    {
                                        ILogonTrigger logonTrigger = trigger as ILogonTrigger;

                                        if (logonTrigger != null && !string.IsNullOrEmpty(logonTrigger.Delay))
                                        {
                                            hasTimeDelay = true;
                                            timeDelay = logonTrigger.Delay;
                                        }

                                        if (!isEnabled)
                                        {
                                            triggerType = TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON;
                                            isEnabled = trigger.Enabled;
                                        }
                                    }
                                }
                            }

                            // Tasks without any boot or logon trigger produce no entry.
                            if (triggerType.HasValue)
                            {
                                // The entry counts as enabled only when both the chosen trigger
                                // and the task itself are enabled.
                                isEnabled = isEnabled ? taskEnabled : false;

                                if (actionCollection != null && actionCollection.Count > 0)
                                {
                                    IExecAction execAction = null;
                                    // The first exec action that casts to IExecAction is used. A
                                    // task whose actions are all of another kind produces no
                                    // entry.
                                    foreach (IAction action in actionCollection)
                                    {
                                        if (action.Type == _TASK_ACTION_TYPE.TASK_ACTION_EXEC)
                                        {
                                            execAction = action as IExecAction;
                                            if (execAction != null)
                                                break;
                                        }
                                    }

                                    if (execAction != null)
                                    {
                                        // folder.Path records which folder the task lives in, so
                                        // tasks with the same name in different folders stay
                                        // distinct.
                                        TaskSchedulerEntry pEntry = new TaskSchedulerEntry(
                                                 taskName,
                                                 isEnabled,
                                                 folder.Path,
                                                 execAction.Path,
                                                 execAction.Arguments,
                                                 hasTimeDelay,
                                                 timeDelay);

                                        // The entry is marked as running with the highest run
                                        // level when the task's principal asks for it.
                                        pEntry.AsAdmin = taskDef.Principal.RunLevel == _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;
                                        // Exactly one trigger is attached: the chosen type with
                                        // the collected delay, which may be null.
                                        pEntry.TaskTriggers.Add(DelayTaskTrigger.Create(triggerType.Value, timeDelay));
                                        configEntryList.Add(pEntry);
                                    }
                                }
                            }
                        }

                    }

                    // Subfolders are read with flags 0. Each recursive call catches its own
                    // exceptions, so a failing subfolder returns what it gathered and its siblings
                    // are still read.
                    ITaskFolderCollection taskFolders = folder.GetFolders(0);
                    foreach (ITaskFolder taskFolder in taskFolders)
                    {
                        List<AutostartEntry> list = GetStartupTaskSchedulerEntryList(taskFolder);
                        configEntryList.AddRange(list);
                    }
                }
            }
            catch (Exception ex)
            {
                // Tasks gathered before the failure are still returned, because the list is
                // returned after the catch.
                Console.WriteLine(ex);
            }
            return configEntryList;
        }

        private static List<AutostartEntry> GetStartupTaskSchedulerEntryList()
        {
            List<AutostartEntry> configEntryList = new List<AutostartEntry>();

            try
            {
                // Missing values leave server, user, domain and password unspecified, so the
                // connection goes to the local machine as the current user.
                ITaskService service = new TaskScheduler.TaskScheduler();
                service.Connect(
                        System.Reflection.Missing.Value,
                        System.Reflection.Missing.Value,
                        System.Reflection.Missing.Value,
                        System.Reflection.Missing.Value);

                // The root folder path is a single backslash. The whole task tree is reached from
                // it through the recursion.
                ITaskFolder rootFolder = service.GetFolder(@"\");

                if (rootFolder != null)
                {
                    // The empty list is replaced by the recursive result, which already contains
                    // the entries of every subfolder.
                    configEntryList = GetStartupTaskSchedulerEntryList(rootFolder);
                }
            }
            catch (Exception)
            {
            }

            // A failure to create the service, connect or open the root folder gives an empty list
            // and logs nothing.
            return configEntryList;
        }

        #endregion
    }
}
