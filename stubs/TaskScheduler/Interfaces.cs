// Stand-in for the taskschd.dll interop types (TaskScheduler 1.1 Type Library) that StartupLogic
// calls: the called members only.
using System.Collections;

namespace TaskScheduler
{
    /// <summary>
    /// Windows also defines TASK_TRIGGER_SESSION_STATE_CHANGE = 11 and
    /// TASK_TRIGGER_CUSTOM_TRIGGER_01 = 12, which this stub lacks; the values it lists match
    /// Windows.
    /// </summary>
    public enum _TASK_TRIGGER_TYPE2
    {
        TASK_TRIGGER_EVENT = 0,
        TASK_TRIGGER_TIME = 1,
        TASK_TRIGGER_DAILY = 2,
        TASK_TRIGGER_WEEKLY = 3,
        TASK_TRIGGER_MONTHLY = 4,
        TASK_TRIGGER_MONTHLYDOW = 5,
        TASK_TRIGGER_IDLE = 6,
        TASK_TRIGGER_REGISTRATION = 7,
        TASK_TRIGGER_BOOT = 8,
        TASK_TRIGGER_LOGON = 9
    }

    public enum _TASK_ACTION_TYPE
    {
        TASK_ACTION_EXEC = 0,
        TASK_ACTION_COM_HANDLER = 5,
        TASK_ACTION_SEND_EMAIL = 6,
        TASK_ACTION_SHOW_MESSAGE = 7
    }

    public enum _TASK_ENUM_FLAGS
    {
        TASK_ENUM_HIDDEN = 1
    }

    public enum _TASK_CREATION
    {
        TASK_VALIDATE_ONLY = 1,
        TASK_CREATE = 2,
        TASK_UPDATE = 4,
        TASK_CREATE_OR_UPDATE = 6,
        TASK_DISABLE = 8
    }

    /// <summary>
    /// Windows also has TASK_LOGON_GROUP = 4, TASK_LOGON_SERVICE_ACCOUNT = 5 and
    /// TASK_LOGON_INTERACTIVE_TOKEN_OR_PASSWORD = 6, which this stub lacks.
    /// </summary>
    public enum _TASK_LOGON_TYPE
    {
        TASK_LOGON_NONE = 0,
        TASK_LOGON_PASSWORD = 1,
        TASK_LOGON_S4U = 2,
        TASK_LOGON_INTERACTIVE_TOKEN = 3
    }

    public enum _TASK_RUNLEVEL
    {
        TASK_RUNLEVEL_LUA = 0,
        TASK_RUNLEVEL_HIGHEST = 1
    }

    public interface ITaskService
    {
        void Connect(object serverName, object user, object domain, object password);
        ITaskFolder GetFolder(string path);
        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        string Path { get; }
        ITaskFolderCollection GetFolders(int flags);
        IRegisteredTaskCollection GetTasks(int flags);
        IRegisteredTask GetTask(string path);
        void DeleteTask(string name, int flags);
        IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password,
            _TASK_LOGON_TYPE logonType, object sddl);
    }

    public interface ITaskFolderCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IRegisteredTaskCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IRegisteredTask
    {
        string Name { get; }
        string Path { get; }
        bool Enabled { get; set; }
        ITaskDefinition Definition { get; }
    }

    public interface ITaskDefinition
    {
        ITaskSettings Settings { get; }
        IPrincipal Principal { get; }
        ITriggerCollection Triggers { get; }
        IActionCollection Actions { get; }
    }

    public interface ITaskSettings
    {
        bool Enabled { get; set; }
        bool Hidden { get; set; }
        bool StopIfGoingOnBatteries { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
        IIdleSettings IdleSettings { get; }
    }

    public interface IIdleSettings
    {
        bool StopOnIdleEnd { get; set; }
    }

    public interface IPrincipal
    {
        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    /// <summary>
    /// The Windows collection also has a 1-based indexer, Remove and Clear; this stub gives only
    /// Count, Create and enumeration.
    /// </summary>
    public interface ITriggerCollection : IEnumerable
    {
        int Count { get; }
        ITrigger Create(_TASK_TRIGGER_TYPE2 type);
    }

    public interface ITrigger
    {
        _TASK_TRIGGER_TYPE2 Type { get; }
        bool Enabled { get; set; }
        string StartBoundary { get; set; }
    }

    public interface IBootTrigger : ITrigger
    {
        string Delay { get; set; }
    }

    public interface ILogonTrigger : ITrigger
    {
        string Delay { get; set; }
    }

    public interface IDailyTrigger : ITrigger
    {
        short DaysInterval { get; set; }
    }

    public interface IWeeklyTrigger : ITrigger
    {
        short DaysOfWeek { get; set; }
        short WeeksInterval { get; set; }
    }

    public interface IMonthlyTrigger : ITrigger
    {
        int DaysOfMonth { get; set; }
        short MonthsOfYear { get; set; }
        bool RunOnLastDayOfMonth { get; set; }
    }

    public interface IMonthlyDOWTrigger : ITrigger
    {
        short DaysOfWeek { get; set; }
        short WeeksOfMonth { get; set; }
        short MonthsOfYear { get; set; }
        bool RunOnLastWeekOfMonth { get; set; }
    }

    public interface IActionCollection : IEnumerable
    {
        int Count { get; }
        IAction Create(_TASK_ACTION_TYPE type);
    }

    public interface IAction
    {
        _TASK_ACTION_TYPE Type { get; }
    }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
    }
}
