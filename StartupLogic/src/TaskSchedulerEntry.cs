using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TaskScheduler;
using System.Security.AccessControl;
using System.IO;
using System.Threading;
using System.Reflection;

namespace StartupLogic
{
    public class TaskSchedulerEntry : AutostartEntry
    {
        public TaskSchedulerEntry()
            : base()
        { }

		public TaskSchedulerEntry(string name, bool enabled, string entryPath, string path, string arguments, bool delayed, string time)
        {
            AutorunType = AutorunType.TaskScheduler;
            Name = name;
            m_Time = time;
            m_EntryPath = entryPath;
			
			if (!enabled)
				Status = Status.Deactive;
			else if (delayed)
				Status = Status.Delayed;
			else
				Status = Status.Active;

			Path = path.Trim('\"');
            Arguments = arguments;
            StartUser = StartUser.AllUsers;          
        }

        /// <summary>
        /// A task that is not registered yet: Create registers it with these triggers, starting at
        /// dateTime. It counts as delayed when a boot or logon trigger has a delay.
        /// </summary>
        public TaskSchedulerEntry(StartUser startUser, string name, string entryPath, bool enabled, string path, string arguments,
            bool asAdmin, List<ITaskTrigger> triggers, DateTime dateTime)
            : this(name, enabled, entryPath, path, arguments, false, null)
        {
            StartUser = startUser;
            AsAdmin = asAdmin;
            DateTime = dateTime;
            TaskTriggers.AddRange(triggers.Where(t => t != null));
            var delay = TaskTriggers.OfType<DelayTaskTrigger>().Select(t => t.DelayText).FirstOrDefault(t => t != null);
            if (enabled && delay != null)
            {
                Status = Status.Delayed;
                m_Time = delay;
            }
        }

        [XmlIgnore]
        public List<ITaskTrigger> TaskTriggers { get; } = new List<ITaskTrigger>();

        public DateTime DateTime { get; set; } = DateTime.Now;

        public ITaskTrigger GeTaskTrigger() => TaskTriggers.FirstOrDefault();
           
        private bool m_Admin;
        private string m_Time;
        private string m_EntryPath;

        public bool AsAdmin
        {
            get { return m_Admin; }
            set { m_Admin = value; }
        }

        public string Time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public string TaskSchedulerFolderPath
        {
            get { return m_EntryPath; }
            set { m_EntryPath = value; }
        }

        public override void ChangeStatus(Status status)
        {
            // Returning early when the status already matches avoids connecting to the scheduler
            // and re-registering the task for nothing.
            if (Status == status)
                return;                     
            
            // Create the TaskService object 
            ITaskService ts = new TaskScheduler.TaskScheduler();

            ts.Connect(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            ITaskFolder tf=null;
            if (String.IsNullOrEmpty(m_EntryPath))
                tf = ts.GetFolder(@"\");
            else
                tf = ts.GetFolder(m_EntryPath);
            
			IRegisteredTask rt = tf.GetTask(Name);

			// Edits are made on the registered task's own definition and only take effect once it
			// is registered again.
			ITaskDefinition def = rt.Definition;

			bool modify = false;

			//Zmiana triggerów, tak aby nie wystêpowa³o opóŸnienie
			if (def != null)
			{
				ITriggerCollection collection = def.Triggers;
				if (collection != null)
				{
					foreach (ITrigger trigger in collection)
					{
						if (trigger.Type == _TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT)
						{
							IBootTrigger bootTrigger = trigger as IBootTrigger;
							if (bootTrigger != null)
							{
								if (!String.IsNullOrEmpty(bootTrigger.Delay))
								{
									bootTrigger.Delay = null;
									modify = true;
								}
								if (!bootTrigger.Enabled)
								{
									bootTrigger.Enabled = true;
									modify = true;
								}
							}
						}
						else if (trigger.Type == _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON)
						{
							ILogonTrigger logonTrigger = trigger as ILogonTrigger;
							if (logonTrigger != null)
							{
								if (!String.IsNullOrEmpty(logonTrigger.Delay))
								{
									logonTrigger.Delay = null;
									modify = true;
								}
								if (!logonTrigger.Enabled)
								{
									logonTrigger.Enabled = true;
									modify = true;
								}
							}
						}
					}
				}

				if (modify)
				{
					// Registering with TASK_UPDATE and TASK_LOGON_NONE keeps the existing
					// principal; this only happens when a trigger was actually changed.
					tf.RegisterTaskDefinition(rt.Name, def, (int)_TASK_CREATION.TASK_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
				}
			}

			// The pause sits between re-registering and toggling Enabled, and the Enabled write
			// goes to the task object fetched before that registration.
			Thread.Sleep(500);
            // Both Active and Delayed leave the task enabled; every other status, including Block
            // and Delete, disables it.
            rt.Enabled = status == StartupLogic.Status.Active || status == StartupLogic.Status.Delayed;

			Status = status;
        }

        public override void ChangeStartUser(StartUser startUser)
        {
            //not implemented    
        }

        public override bool RestoreChanges(AutostartEntry backup)
        {
            if (backup != null && backup is TaskSchedulerEntry)
            {
                TaskSchedulerEntry entry = backup as TaskSchedulerEntry;

                if (backup.Status != Status)
                {
                    // A Delayed backup with a stored time is restored through SetDelay so the
                    // delay value is written back; a Delayed backup without a time falls back to
                    // ChangeStatus, which enables the task with no delay.
                    if (backup.Status == Status.Delayed && !String.IsNullOrEmpty(entry.Time))
                    {
                        SetDelay(entry.Time);
                    }
                    else
                    {
                        ChangeStatus(backup.Status);
                    }
                }
            }

            // Returns true even when the backup is null or of another entry type and nothing was
            // restored.
            return true;
        }

        public override void Delete()
        {
            // Create the TaskService object 
            ITaskService ts = new TaskScheduler.TaskScheduler();

            ts.Connect(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            ITaskFolder tf = null;
            if (String.IsNullOrEmpty(m_EntryPath))
                tf = ts.GetFolder(@"\");
            else
                tf = ts.GetFolder(m_EntryPath);

            //  Remove the spefied task name from the folder.
            tf.DeleteTask(Name, 0);      
        }

        /// <summary>
        /// Writes the same delay to every boot and logon trigger; Status becomes Delayed only if at
        /// least one such trigger existed.
        /// </summary>
        private void SetDelay(string delayTime)
        {
            if (!String.IsNullOrEmpty(delayTime))
            {
                // Create the TaskService object 
                ITaskService ts = new TaskScheduler.TaskScheduler();

                ts.Connect(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                ITaskFolder tf = null;
                if (String.IsNullOrEmpty(m_EntryPath))
                    tf = ts.GetFolder(@"\");
                else
                    tf = ts.GetFolder(m_EntryPath);

                IRegisteredTask rt = tf.GetTask(Name);

                ITaskDefinition def = rt.Definition;

                bool modify = false;

                if (def != null)
                {
                    ITriggerCollection collection = def.Triggers;
                    if (collection != null)
                    {
                        foreach (ITrigger trigger in collection)
                        {
                            if (trigger.Type == _TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT)
                            {
                                IBootTrigger bootTrigger = trigger as IBootTrigger;
                                if (bootTrigger != null)
                                {
                                    bootTrigger.Delay = delayTime;
                                    modify = true;
                                }
                            }
                            else if (trigger.Type == _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON)
                            {
                                ILogonTrigger logonTrigger = trigger as ILogonTrigger;
                                if (logonTrigger != null)
                                {
                                    logonTrigger.Delay = delayTime;
                                    modify = true;
                                }
                            }
                        }
                    }

					if (modify)
					{
						tf.RegisterTaskDefinition(rt.Name, def, (int)_TASK_CREATION.TASK_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
						Thread.Sleep(500);
						rt.Enabled = true;
						Status = Status.Delayed;
					}
                }                
            }
        }

        /// <summary>
        /// Minutes become an ISO 8601 duration, e.g. 15 gives "PT15M"; zero or negative values
        /// leave the task untouched.
        /// </summary>
        public void SetDelay(int minutes)
        {
            if (minutes > 0)
                SetDelay("PT" + minutes + "M");
        }

		/// <summary>
		/// Metoda aktywuje ustawienia taska, w zale¿noœci od parametrów. Poniewa¿ przy starcie systemu Windows Vista/7 uruchamia
		/// Task'i z op¿nieniem (nie wiadomo czy chodzi tutaj o op¿nienie w obes³udze triggerów czy o op¿nienie systemowe), wprowadzona
		/// zosta³a mo¿liwoœæ ustawiania op¿nieñ bezpoœrednio w harmonogramie zadañ dla logowania oraz startu systemu. Je¿eli jako parametr
		/// delayTime ustawimy liczbê > 0 to otrzymamy zarejestrowany przez nas startup. W przypadku, gdy parametr delayTime = 0 otrzymamy
		/// zwyk³y startup do uruchamiania aplikacji natychmiast.
		/// </summary>
		public static TaskSchedulerEntry CreateEntry(bool autostart, string path, string parameter, string name, bool highestRights, bool delayed, int delayTime)
		{
			string delay = null;

			// A delay string is built only when delayed is set and delayTime is positive;
			// otherwise null is passed and the task starts without delay.
			if (delayed && delayTime > 0)
				delay = "PT" + delayTime + "M";

			return CreateEntry(autostart, path, parameter, name, highestRights, delayed, delay);
		}

		/// <summary>
		/// Metoda aktywuje ustawienia taska, w zale¿noœci od parametrów. Poniewa¿ przy starcie systemu Windows Vista/7 uruchamia
		/// Task'i z op¿nieniem (nie wiadomo czy chodzi tutaj o op¿nienie w obes³udze triggerów czy o op¿nienie systemowe), wprowadzona
		/// zosta³a mo¿liwoœæ ustawiania op¿nieñ bezpoœrednio w harmonogramie zadañ dla logowania oraz startu systemu. Je¿eli jako parametr
		/// delayTime ustawimy liczbê > 0 to otrzymamy zarejestrowany przez nas startup. W przypadku, gdy parametr delayTime = 0 otrzymamy
		/// zwyk³y startup do uruchamiania aplikacji natychmiast.
		/// </summary>
		public static TaskSchedulerEntry CreateEntry(bool autostart, string path, string parameter, string name, bool highestRights, bool delayed, string delayTime)
		{
			if (String.IsNullOrEmpty(path))
				throw new ArgumentException("Path cannot be empty");

			if (String.IsNullOrEmpty(name))
				name = System.IO.Path.GetFileNameWithoutExtension(path);

			// A task that cannot be registered (e.g. without the rights for the highest run level)
			// throws to the caller.
			var entry = new TaskSchedulerEntry(StartUser.AllUsers, name, @"\", autostart, path, parameter, highestRights,
				new List<ITaskTrigger> { DelayTaskTrigger.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON, delayed ? delayTime : null) }, DateTime.Now);
			entry.Create();
			return entry;
		}

        /// <summary>
        /// Registers the task (or replaces one of the same name) with its triggers, its program
        /// and, when AsAdmin, the highest run level.
        /// </summary>
        public override void Create()
        {
            ITaskService ts = new TaskScheduler.TaskScheduler();
            ts.Connect(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            ITaskFolder tf = ts.GetFolder(String.IsNullOrEmpty(m_EntryPath) ? @"\" : m_EntryPath);

            ITaskDefinition def = ts.NewTask(0);
            def.Settings.Enabled = Status != Status.Deactive;
            def.Settings.Hidden = false;
            def.Settings.StopIfGoingOnBatteries = false;
            def.Settings.DisallowStartIfOnBatteries = false;
            def.Settings.IdleSettings.StopOnIdleEnd = false;
            if (AsAdmin)
                def.Principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;

            foreach (TaskTrigger trigger in TaskTriggers)
                trigger.AddTo(def.Triggers, DateTime);

            IExecAction execAction = (IExecAction)def.Actions.Create(_TASK_ACTION_TYPE.TASK_ACTION_EXEC);
            execAction.Path = Path;
            if (!String.IsNullOrEmpty(Arguments))
                execAction.Arguments = Arguments;
            execAction.WorkingDirectory = System.IO.Path.GetDirectoryName(Path);

            tf.RegisterTaskDefinition(Name, def, (int)_TASK_CREATION.TASK_CREATE_OR_UPDATE, null, null, _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
        }

        /// <summary>
        /// Reads a task file as the Task Scheduler keeps it (System32\Tasks). Like the listing, only
        /// a task that starts at boot or logon and runs a program is an entry.
        /// </summary>
        public static OneResult<IAutostartEntry> FromFile(string file)
        {
            XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            XElement task = XDocument.Load(file).Root;
            XElement trigger = task?.Element(ns + "Triggers")?.Elements().FirstOrDefault(t => t.Name == ns + "BootTrigger" || t.Name == ns + "LogonTrigger");
            XElement exec = task?.Element(ns + "Actions")?.Element(ns + "Exec");
            if (trigger == null || exec == null)
                return new OneResult<IAutostartEntry>(null);

            string delay = (string)trigger.Element(ns + "Delay");
            bool enabled = (string)task.Element(ns + "Settings")?.Element(ns + "Enabled") != "false" && (string)trigger.Element(ns + "Enabled") != "false";
            string directory = System.IO.Path.GetDirectoryName(file);
            int tasks = directory.LastIndexOf(@"\Tasks", StringComparison.OrdinalIgnoreCase);
            var entry = new TaskSchedulerEntry(System.IO.Path.GetFileName(file), enabled, tasks < 0 ? @"\" : @"\" + directory.Substring(tasks + 6).Trim('\\'),
                (string)exec.Element(ns + "Command") ?? "", (string)exec.Element(ns + "Arguments"), !string.IsNullOrEmpty(delay), delay);
            entry.AsAdmin = (string)task.Element(ns + "Principals")?.Element(ns + "Principal")?.Element(ns + "RunLevel") == "HighestAvailable";
            entry.TaskTriggers.Add(DelayTaskTrigger.Create(trigger.Name == ns + "BootTrigger" ? _TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT : _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON, delay));
            return new OneResult<IAutostartEntry>(entry);
        }
		
		public override AutostartEntry Clone()
        {
            // The clone carries over status, folder path, command and delay time; AsAdmin is not
            // copied.
            TaskSchedulerEntry clone = new TaskSchedulerEntry(Name, Status == Status.Active || Status == Status.Delayed, m_EntryPath, Path, Arguments, Status == Status.Delayed, m_Time);
			return clone;
        }
		
    }
}
