using System;
using System.Linq;
using System.Xml;
using TaskScheduler;

namespace StartupLogic
{
    /// <summary>
    /// The flag values are cast straight to the short masks of the trigger, so each member must
    /// keep its bit value.
    /// </summary>
    public static class TaskTriggerEnums
    {
        [Flags]
        public enum DaysOfTheWeek : short
        {
            Sunday = 0x1, Monday = 0x2, Tuesday = 0x4, Wednesday = 0x8, Thursday = 0x10, Friday = 0x20, Saturday = 0x40
        }

        [Flags]
        public enum MonthsOfTheYear : short
        {
            Januar = 0x1, Februar = 0x2, März = 0x4, April = 0x8, Mai = 0x10, Juni = 0x20,
            Juli = 0x40, August = 0x80, September = 0x100, Oktober = 0x200, November = 0x400, Dezember = 0x800
        }

        [Flags]
        public enum WhichWeek : short
        {
            /// <summary>
            /// Last is never written as a week bit. WriteTo clears it, so First | Last (0x11) is
            /// written as 0x1; the last week is set through RunOnLastWeekOfMonth instead.
            /// </summary>
            First = 0x1, Second = 0x2, Third = 0x4, Fourth = 0x8, Last = 0x10
        }
    }

    /// <summary>
    /// When a task starts. Each kind writes itself into a trigger of the Task Scheduler.
    /// </summary>
    public interface ITaskTrigger
    {
        ITaskTrigger Clone();
    }

    public abstract class TaskTrigger : ITaskTrigger
    {
        /// <summary>
        /// This is a shallow copy. MonthlyTaskTrigger's day array is shared with the clone until
        /// SetDaysOfMonth assigns a new array, so changing its elements changes both.
        /// </summary>
        public ITaskTrigger Clone() => (ITaskTrigger)MemberwiseClone();

        /// <summary>
        /// This must name the kind whose interface WriteTo casts to; any other kind makes that cast
        /// throw InvalidCastException.
        /// </summary>
        internal abstract _TASK_TRIGGER_TYPE2 Type { get; }

        internal abstract void WriteTo(ITrigger trigger);

        internal void AddTo(ITriggerCollection triggers, DateTime start)
        {
            ITrigger trigger = triggers.Create(Type);
            // No time-zone offset is written, and start.Kind is ignored.
            trigger.StartBoundary = start.ToString("yyyy-MM-dd'T'HH:mm:ss");
            trigger.Enabled = true;
            // WriteTo runs last, after the common fields are set, on the trigger that Type just
            // created.
            WriteTo(trigger);
        }
    }

    /// <summary>A boot or logon trigger, with an optional delay.</summary>
    public abstract class DelayTaskTrigger : TaskTrigger
    {
        private TimeSpan _delay;

        public void SetDelay(TimeSpan delay) => _delay = delay;

        public TimeSpan GetDelay() => _delay;

        /// <summary>The delay as the Task Scheduler writes it ("PT5M"), or null.</summary>
        internal string DelayText
        {
            // A zero or negative delay gives null, so no delay is written. Five minutes gives
            // "PT5M".
            get => _delay > TimeSpan.Zero ? XmlConvert.ToString(_delay) : null;
            // Null or "" resets the delay to zero. Text that is not an XML duration throws
            // FormatException and keeps the old delay.
            set => _delay = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value);
        }

        internal static DelayTaskTrigger Create(_TASK_TRIGGER_TYPE2 type, string delay)
        {
            // Every type other than TASK_TRIGGER_BOOT gives a logon trigger.
            DelayTaskTrigger trigger = type == _TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT ? new BootTaskTrigger() : new LogonTaskTrigger();
            trigger.DelayText = delay;
            return trigger;
        }
    }

    public class BootTaskTrigger : DelayTaskTrigger
    {
        internal override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_BOOT;

        internal override void WriteTo(ITrigger trigger) => ((IBootTrigger)trigger).Delay = DelayText;
    }

    public class LogonTaskTrigger : DelayTaskTrigger
    {
        internal override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON;

        internal override void WriteTo(ITrigger trigger) => ((ILogonTrigger)trigger).Delay = DelayText;
    }

    public class DailyTaskTrigger : TaskTrigger
    {
        /// <summary>
        /// The default of 1 runs every day. The value is written unchanged, without a range check.
        /// </summary>
        private short _daysInterval = 1;

        public void SetDaysInterval(short days) => _daysInterval = days;

        public short GetDaysInterval() => _daysInterval;

        internal override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY;

        internal override void WriteTo(ITrigger trigger) => ((IDailyTrigger)trigger).DaysInterval = _daysInterval;
    }

    public class WeeklyTaskTrigger : TaskTrigger
    {
        /// <summary>
        /// The default runs every week. No day is selected until SetDaysOfTheWeeks is called.
        /// </summary>
        private short _weeksInterval = 1;
        private TaskTriggerEnums.DaysOfTheWeek _days;

        public void SetWeeksInterval(short weeks) => _weeksInterval = weeks;

        public short GetWeeksInterval() => _weeksInterval;

        public void SetDaysOfTheWeeks(TaskTriggerEnums.DaysOfTheWeek days) => _days = days;

        public TaskTriggerEnums.DaysOfTheWeek GetDaysOfTheWeek() => _days;

        internal override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY;

        internal override void WriteTo(ITrigger trigger)
        {
            var weekly = (IWeeklyTrigger)trigger;
            weekly.WeeksInterval = _weeksInterval;
            weekly.DaysOfWeek = (short)_days;
        }
    }

    public class MonthlyTaskTrigger : TaskTrigger
    {
        private int[] _days = new int[0];
        private TaskTriggerEnums.MonthsOfTheYear _months;
        private bool _lastDay;

        public void SetDaysOfMonth(int[] days) => _days = days;

        public int[] GetDaysOfMonth() => _days;

        public void SetMonthsOfYear(TaskTriggerEnums.MonthsOfTheYear months) => _months = months;

        public TaskTriggerEnums.MonthsOfTheYear GetMonthsOfTheYear() => _months;

        public void SetRunOnLastDayOfMonth(bool lastDay) => _lastDay = lastDay;

        public bool GetRunOnLastDayOfMonth() => _lastDay;

        internal override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY;

        internal override void WriteTo(ITrigger trigger)
        {
            // Days {1, 3} give the mask 0b101 = 5, and an empty array writes 0.
            var monthly = (IMonthlyTrigger)trigger;
            // Day n is bit n-1, as the Task Scheduler keeps it.
            monthly.DaysOfMonth = _days.Aggregate(0, (mask, day) => mask | 1 << (day - 1));
            monthly.MonthsOfYear = (short)_months;
            monthly.RunOnLastDayOfMonth = _lastDay;
        }
    }

    public class MonthlyDowTaskTrigger : TaskTrigger
    {
        private TaskTriggerEnums.DaysOfTheWeek _days;
        private TaskTriggerEnums.WhichWeek _weeks;
        private TaskTriggerEnums.MonthsOfTheYear _months;
        private bool _lastWeek;

        public void SetDaysOfWeek(TaskTriggerEnums.DaysOfTheWeek days) => _days = days;

        public TaskTriggerEnums.DaysOfTheWeek GetDaysOfTheWeek() => _days;

        public void SetWhichWeeks(TaskTriggerEnums.WhichWeek weeks) => _weeks = weeks;

        public TaskTriggerEnums.WhichWeek GetWhichWeek() => _weeks;

        public void SetRunOnLastWeekOfMonth(bool lastWeek) => _lastWeek = lastWeek;

        public void SetMonthsOfYear(TaskTriggerEnums.MonthsOfTheYear months) => _months = months;

        public TaskTriggerEnums.MonthsOfTheYear GetMonthsOfTheYear() => _months;

        internal override _TASK_TRIGGER_TYPE2 Type => _TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLYDOW;

        internal override void WriteTo(ITrigger trigger)
        {
            var monthly = (IMonthlyDOWTrigger)trigger;
            monthly.DaysOfWeek = (short)_days;
            monthly.WeeksOfMonth = (short)(_weeks & ~TaskTriggerEnums.WhichWeek.Last);
            monthly.MonthsOfYear = (short)_months;
            monthly.RunOnLastWeekOfMonth = _lastWeek;
        }
    }
}
