namespace StartupLogic
{
    /// <summary>
    /// Numeric values are explicit, so code that stores or compares them relies on these numbers
    /// staying fixed. Undefined is no status, as the list's "no filter" uses it.
    /// </summary>
    public enum Status { Undefined = 0, Active = 1, Deactive = 2, Delayed = 3, Block = 4, Delete = 5 };

    public enum StartUser { ActualUser = 1, AllUsers = 2 };

    /// <summary>
    /// Undefined takes the next implicit value, 4.
    /// </summary>
    public enum Location { Autostart = 1, Registry = 2, TaskScheduler = 3, Undefined };

    /// <summary>
    /// Negative values mark a rating that is missing rather than a score between Bad and Good.
    /// </summary>
    public enum UserRatingValue { NotLoaded=-2, NotAvailable=-1, Bad=0, Good=100}

    public enum AutorunType 
    {
        UserRun = 0,
       UserRunOnce = 1, 
       LocalRun = 2, 
       LocalRunOnce = 3, 
        LocalRunOnceEx = 4,
       LocalRunWow6432 = 5,
        LocalRunOnceWow6432 = 6,
       LocalServices = 7, 
       LocalServicesOnce = 8, 
        UserSpecialRun = 9,
        UserSpecialLoad = 10, 
       LocalSpecialRun = 11, 
       LocalSpecialLoad = 12, 
        UserPolicies = 13,
        LocalPolicies = 14,
        UserAutorun = 15,
        AllUsersAutorun = 16,        
        TaskScheduler = 17,
		StartupStar = 18
    };   
}

namespace StartupLogic
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Microsoft.Win32;

    /// <summary>
    /// One program that starts with Windows, wherever it is kept: a registry value, a file in a
    /// startup folder or a task. Disabled entries are kept beside the active ones, in an
    /// "AutorunsDisabled" key or folder.
    /// </summary>
    [XmlInclude(typeof(RegistryEntry))]
    [XmlInclude(typeof(AutostartFolderEntry))]
    [XmlInclude(typeof(TaskSchedulerEntry))]
    public abstract class AutostartEntry : IAutostartEntry
    {
        public const string NotAllowed = "This operation is not allowed for this entry.";

        private const string DisabledName = "AutorunsDisabled";
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\";
        private const string Wow6432RunKey = @"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\";
        private const string WindowsKey = @"Software\Microsoft\Windows NT\CurrentVersion\Windows";
        private const string PoliciesKey = @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run";

        /// <summary>A command line that starts with rundll32 keeps it as its path and the rest as arguments.</summary>
        protected static readonly string rundll32Path = System.IO.Path.Combine(Environment.SystemDirectory, "rundll32.exe");

        /// <summary>The types that start for the current user only.</summary>
        public static readonly List<AutorunType> OneUserAutorunType = new List<AutorunType>
        {
            AutorunType.UserRun, AutorunType.UserRunOnce, AutorunType.UserSpecialRun, AutorunType.UserSpecialLoad,
            AutorunType.UserPolicies, AutorunType.UserAutorun
        };

        /// <summary>The registry type an entry moves to when it changes between one user and all users.</summary>
        public static readonly Dictionary<AutorunType, AutorunType> RegistryUserChangeKey = new Dictionary<AutorunType, AutorunType>
        {
            { AutorunType.UserRun, AutorunType.LocalRun }, { AutorunType.LocalRun, AutorunType.UserRun },
            { AutorunType.UserRunOnce, AutorunType.LocalRunOnce }, { AutorunType.LocalRunOnce, AutorunType.UserRunOnce },
            { AutorunType.UserSpecialRun, AutorunType.LocalSpecialRun }, { AutorunType.LocalSpecialRun, AutorunType.UserSpecialRun },
            { AutorunType.UserSpecialLoad, AutorunType.LocalSpecialLoad }, { AutorunType.LocalSpecialLoad, AutorunType.UserSpecialLoad },
            { AutorunType.UserPolicies, AutorunType.LocalPolicies }, { AutorunType.LocalPolicies, AutorunType.UserPolicies },
            { AutorunType.LocalRunOnceEx, AutorunType.UserRunOnce }, { AutorunType.LocalRunWow6432, AutorunType.UserRun },
            { AutorunType.LocalRunOnceWow6432, AutorunType.UserRunOnce }, { AutorunType.LocalServices, AutorunType.UserRun },
            { AutorunType.LocalServicesOnce, AutorunType.UserRunOnce }
        };

        public string Name { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public Status Status { get; set; }
        public StartUser StartUser { get; set; }
        public AutorunType AutorunType { get; set; }
        public bool IsNotALink { get; set; }

        [XmlIgnore]
        public Location Location => AutorunType == AutorunType.TaskScheduler ? Location.TaskScheduler
            : AutorunType == AutorunType.UserAutorun || AutorunType == AutorunType.AllUsersAutorun ? Location.Autostart
            : Location.Registry;

        /// <summary>The command line: the path, quoted when arguments follow.</summary>
        [XmlIgnore]
        public string ParameterPath => string.IsNullOrEmpty(Arguments) ? Path : "\"" + Path + "\" " + Arguments;

        public abstract void ChangeStatus(Status status);
        public abstract void ChangeStartUser(StartUser startUser);
        public abstract void Delete();

        /// <summary>Writes the entry where its type and status say it is kept.</summary>
        public abstract void Create();

        public abstract bool RestoreChanges(AutostartEntry backup);
        public abstract AutostartEntry Clone();

        IAutostartEntry IAutostartEntry.Clone() => Clone();

        /// <summary>Same place, name and command; the status does not count.</summary>
        public override bool Equals(object obj)
        {
            return obj is AutostartEntry other && AutorunType == other.AutorunType &&
                   string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(Arguments ?? "", other.Arguments ?? "", StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return ((int)AutorunType * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? "") ^
                   StringComparer.OrdinalIgnoreCase.GetHashCode(Path ?? "");
        }

        public static RegistryKey RootKeyOfItem(AutorunType type)
        {
            return OneUserAutorunType.Contains(type) ? Registry.CurrentUser : Registry.LocalMachine;
        }

        /// <summary>The key that holds the type's entries; inactive ones are in its AutorunsDisabled subkey.</summary>
        public static string RegistryPathOfItem(AutorunType type, bool active)
        {
            string path;
            switch (type)
            {
                case AutorunType.UserRun:
                case AutorunType.LocalRun: path = RunKey + "Run"; break;
                case AutorunType.UserRunOnce:
                case AutorunType.LocalRunOnce: path = RunKey + "RunOnce"; break;
                case AutorunType.LocalRunOnceEx: path = RunKey + "RunOnceEx"; break;
                case AutorunType.LocalRunWow6432: path = Wow6432RunKey + "Run"; break;
                case AutorunType.LocalRunOnceWow6432: path = Wow6432RunKey + "RunOnce"; break;
                case AutorunType.LocalServices: path = RunKey + "RunServices"; break;
                case AutorunType.LocalServicesOnce: path = RunKey + "RunServicesOnce"; break;
                case AutorunType.UserSpecialRun:
                case AutorunType.UserSpecialLoad:
                case AutorunType.LocalSpecialRun:
                case AutorunType.LocalSpecialLoad: path = WindowsKey; break;
                case AutorunType.UserPolicies:
                case AutorunType.LocalPolicies: path = PoliciesKey; break;
                default: return null;
            }
            return active ? path : path + @"\" + DisabledName;
        }

        /// <summary>The value that lists the programs of a special type (Run or Load).</summary>
        public static string RegistryValueOfItem(AutorunType type)
        {
            return type == AutorunType.UserSpecialLoad || type == AutorunType.LocalSpecialLoad ? "Load" : "Run";
        }

        /// <summary>The startup folder of the type, or its AutorunsDisabled subfolder; "" where the system has none.</summary>
        public static string FolderPathOfItem(AutorunType type, bool active)
        {
            string folder = type == AutorunType.AllUsersAutorun ? Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup)
                : type == AutorunType.UserAutorun ? Environment.GetFolderPath(Environment.SpecialFolder.Startup)
                : string.Empty;
            return string.IsNullOrEmpty(folder) || active ? folder : System.IO.Path.Combine(folder, DisabledName);
        }

        public static void CreateAutorunsDisabledFolder(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}
