// Stand-in for the Windows Task Scheduler service (the TaskScheduler coclass of taskschd.dll):
// it keeps each registered task as a file under LocalAppData\TaskSchedulerStandIn\Tasks, in
// folders as the task paths give them, so tasks are kept, listed, changed and deleted for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace TaskScheduler
{
    public class TaskScheduler : ITaskService
    {
        private string _root;

        public static string RootDirectory =>
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TaskSchedulerStandIn", "Tasks");

        /// <summary>
        /// Windows connects to the machine and account given. This stub ignores all four arguments
        /// and always works on the local folder under LocalAppData, which it creates if needed.
        /// </summary>
        public void Connect(object serverName, object user, object domain, object password)
        {
            _root = RootDirectory;
            Directory.CreateDirectory(_root);
        }

        public ITaskFolder GetFolder(string path)
        {
            if (_root == null)
                throw new InvalidOperationException("Not connected");
            var folder = new TaskFolder(_root, path);
            if (!Directory.Exists(folder.Directory))
                throw new FileNotFoundException("Task folder not found", path);
            return folder;
        }

        public ITaskDefinition NewTask(uint flags) => new TaskDefinition();
    }

    public class TaskFolder : ITaskFolder
    {
        private readonly string _root;

        public TaskFolder(string root, string path)
        {
            _root = root;
            Path = "\\" + (path ?? "").Trim('\\');
        }

        public string Path { get; }

        internal string Directory => System.IO.Path.Combine(_root, Path.Trim('\\').Replace('\\', System.IO.Path.DirectorySeparatorChar));

        private string FileOf(string name) => System.IO.Path.Combine(Directory, name);

        public ITaskFolderCollection GetFolders(int flags) =>
            new Collection<TaskFolder>(System.IO.Directory.GetDirectories(Directory)
                .Select(d => new TaskFolder(_root, Path.TrimEnd('\\') + "\\" + System.IO.Path.GetFileName(d))));

        /// <summary>
        /// Windows leaves hidden tasks out unless the flags include TASK_ENUM_HIDDEN. This stub
        /// ignores the flags and lists every file in the folder, whether hidden or not.
        /// </summary>
        public IRegisteredTaskCollection GetTasks(int flags) =>
            new Collection<RegisteredTask>(System.IO.Directory.GetFiles(Directory).Select(f => new RegisteredTask(f, Path)));

        public IRegisteredTask GetTask(string path)
        {
            if (!File.Exists(FileOf(path)))
                throw new FileNotFoundException("Task not found", path);
            return new RegisteredTask(FileOf(path), Path);
        }

        public void DeleteTask(string name, int flags)
        {
            if (!File.Exists(FileOf(name)))
                throw new FileNotFoundException("Task not found", name);
            File.Delete(FileOf(name));
        }

        /// <summary>
        /// Windows honours TASK_VALIDATE_ONLY, which stores nothing, and TASK_DISABLE, and it uses
        /// the account, logon type and security descriptor. This stub ignores all of these and only
        /// checks TASK_CREATE and TASK_UPDATE before writing the file.
        /// </summary>
        public IRegisteredTask RegisterTaskDefinition(string path, ITaskDefinition definition, int flags, object userId, object password,
            _TASK_LOGON_TYPE logonType, object sddl)
        {
            var file = FileOf(path);
            bool exists = File.Exists(file);
            if (exists && (flags & (int)_TASK_CREATION.TASK_UPDATE) == 0)
                throw new IOException("The task exists: " + path);
            if (!exists && (flags & (int)_TASK_CREATION.TASK_CREATE) == 0)
                throw new FileNotFoundException("Task not found", path);
            RegisteredTask.Write(file, (TaskDefinition)definition);
            return new RegisteredTask(file, Path);
        }
    }

    public class RegisteredTask : IRegisteredTask
    {
        private readonly string _file;
        private readonly string _folder;

        public RegisteredTask(string file, string folder)
        {
            _file = file;
            _folder = folder;
        }

        public string Name => System.IO.Path.GetFileName(_file);

        public string Path => _folder.TrimEnd('\\') + "\\" + Name;

        /// <summary>Read and written through the file, so a change is kept at once.</summary>
        public bool Enabled
        {
            get => Read(_file).SettingsData.Enabled;
            set
            {
                var definition = Read(_file);
                definition.SettingsData.Enabled = value;
                Write(_file, definition);
            }
        }

        public ITaskDefinition Definition => Read(_file);

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(TaskDefinition));

        internal static TaskDefinition Read(string file)
        {
            using (var stream = File.OpenRead(file))
                return (TaskDefinition)Serializer.Deserialize(stream);
        }

        internal static void Write(string file, TaskDefinition definition)
        {
            using (var stream = File.Create(file))
                Serializer.Serialize(stream, definition);
        }
    }

    public class Collection<T> : ITaskFolderCollection, IRegisteredTaskCollection, ITriggerCollection, IActionCollection
    {
        private readonly List<T> _items;
        private readonly Func<int, T> _create;

        public Collection(IEnumerable<T> items, Func<int, T> create = null)
        {
            _items = items as List<T> ?? items.ToList();
            _create = create;
        }

        public int Count => _items.Count;

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        public ITrigger Create(_TASK_TRIGGER_TYPE2 type) => (ITrigger)Add((int)type);

        public IAction Create(_TASK_ACTION_TYPE type) => (IAction)Add((int)type);

        private T Add(int type)
        {
            var item = _create(type);
            _items.Add(item);
            return item;
        }
    }

    public class TaskDefinition : ITaskDefinition
    {
        public TaskSettings SettingsData { get; set; } = new TaskSettings();
        public Principal PrincipalData { get; set; } = new Principal();
        public List<Trigger> TriggerList { get; set; } = new List<Trigger>();
        public List<ExecAction> ActionList { get; set; } = new List<ExecAction>();

        ITaskSettings ITaskDefinition.Settings => SettingsData;
        IPrincipal ITaskDefinition.Principal => PrincipalData;
        ITriggerCollection ITaskDefinition.Triggers => new Collection<Trigger>(TriggerList, type => new Trigger { Type = (_TASK_TRIGGER_TYPE2)type });
        /// <summary>
        /// Windows also creates COM handler actions. This stub throws NotSupportedException for
        /// every action type except TASK_ACTION_EXEC.
        /// </summary>
        IActionCollection ITaskDefinition.Actions => new Collection<ExecAction>(ActionList, type =>
            type == (int)_TASK_ACTION_TYPE.TASK_ACTION_EXEC ? new ExecAction() : throw new NotSupportedException(((_TASK_ACTION_TYPE)type).ToString()));
    }

    public class TaskSettings : ITaskSettings
    {
        public bool Enabled { get; set; } = true;
        public bool Hidden { get; set; }
        public bool StopIfGoingOnBatteries { get; set; } = true;
        public bool DisallowStartIfOnBatteries { get; set; } = true;
        public IdleSettings IdleSettingsData { get; set; } = new IdleSettings();
        IIdleSettings ITaskSettings.IdleSettings => IdleSettingsData;
    }

    public class IdleSettings : IIdleSettings
    {
        public bool StopOnIdleEnd { get; set; } = true;
    }

    public class Principal : IPrincipal
    {
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }

    /// <summary>One class for every trigger kind; Type tells which of its members apply.</summary>
    public class Trigger : IBootTrigger, ILogonTrigger, IDailyTrigger, IWeeklyTrigger, IMonthlyTrigger, IMonthlyDOWTrigger
    {
        public _TASK_TRIGGER_TYPE2 Type { get; set; }
        public bool Enabled { get; set; } = true;
        public string StartBoundary { get; set; }
        public string Delay { get; set; }
        public short DaysInterval { get; set; }
        public short DaysOfWeek { get; set; }
        public short WeeksInterval { get; set; }
        public int DaysOfMonth { get; set; }
        public short MonthsOfYear { get; set; }
        public bool RunOnLastDayOfMonth { get; set; }
        public short WeeksOfMonth { get; set; }
        public bool RunOnLastWeekOfMonth { get; set; }
    }

    public class ExecAction : IExecAction
    {
        public _TASK_ACTION_TYPE Type => _TASK_ACTION_TYPE.TASK_ACTION_EXEC;
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
    }
}
