/*
 * Collects the form data for a new start item and builds the matching autostart entry for the
 * chosen Location. GetEntry only builds the entry object, while GetCreatedEntry also calls Create
 * on it.
 */
namespace StartupStar.Model
{
    using StartupLogic;
    using System;
    using System.Collections.Generic;

    internal class StartItemInfos
    {

        public string Name;
        public string Path;
        public string Parameter;
        public StartUser StartUser = StartUser.AllUsers;
        public Location Location;
        public BootTaskTrigger BootTaskTrigger = new BootTaskTrigger();
        public bool NeedHighestRights;
        public DailyTaskTrigger DailyTaskTrigger = new DailyTaskTrigger();
        public LogonTaskTrigger LogonTaskTrigger = new LogonTaskTrigger();
        public MonthlyDowTaskTrigger MonthlyDowTaskTrigger = new MonthlyDowTaskTrigger();
        public MonthlyTaskTrigger MonthlyTaskTrigger = new MonthlyTaskTrigger();
        public WeeklyTaskTrigger WeeklyTaskTrigger = new WeeklyTaskTrigger();
        private List<ITaskTrigger> _taskTriggers;

        public bool IsActive = true;

        public DateTime _dateTime;
        public ITaskTrigger SelectedTaskTrigger;
        /// <summary>
        /// Each instance starts with the boot trigger selected and stamps its own creation time,
        /// which is later passed to task scheduler entries.
        /// </summary>
        public StartItemInfos()
        {
            SelectedTaskTrigger = BootTaskTrigger;
            _dateTime = DateTime.Now;
        }
        public IAutostartEntry GetCreatedEntry()
        {
            var res = GetEntry();
            res.Create();
            return res;
        }

        public IAutostartEntry GetEntry()
        {
            IAutostartEntry res = null;

            // The three Location checks are separate ifs, and only one can match. If Location is
            // none of them, res stays null and GetEntry returns null.
            if (Location == Location.Autostart)
                res = AutostartFolderEntry.CreateEntry(StartUser, Path, Parameter, Name);
            if (Location == Location.Registry)
                res = RegistryEntry.CreateEntry(StartUser, Path, Parameter, Name);
            if (Location == Location.TaskScheduler)
            {
                // Each call makes a new one-element list holding the Clone() of the selected
                // trigger. The entry also receives an empty string as its fourth argument.
                _taskTriggers = new List<ITaskTrigger>();
                _taskTriggers.Add(SelectedTaskTrigger.Clone());
                res = new TaskSchedulerEntry(StartUser, Name, "", IsActive, Path, Parameter,
                   NeedHighestRights, _taskTriggers, _dateTime);
            }
            return res;
        }
    }
}
