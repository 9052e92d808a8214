/*
 * Keeps the chosen months of a year as one TaskTriggerEnums.MonthsOfTheYear flags value behind
 * twelve bindable switches, and turns that value into display text. GetMonthOfTheYear and
 * SetMonthOfTheYear hand the value to callers or take it from them. SetMonthOfTheYear replaces the
 * whole value at once, while the switch setters change one bit each.
 */
using AbCommons.ViewModels;
using StartupLogic;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    /// <summary>
    /// The twelve month properties are views onto a single flags value; each setter sets or clears
    /// one bit and leaves the rest alone, and refreshes AsString.
    /// </summary>
    public class MonthOfYearModel : BaseViewModel
    {
        /// <summary>
        /// Starts at zero, so a new model has no months chosen and ToString returns an empty
        /// string.
        /// </summary>
        private TaskTriggerEnums.MonthsOfTheYear monthsOfTheYear;

        /// <summary>
        /// For example, with März already set, setting Januar to true ORs Januar in and keeps März,
        /// and setting it to false ANDs with the complement and clears only Januar. HasFlag in the
        /// getter is true only when every bit of the named member is present. Assigning the current
        /// value still raises both change events.
        /// </summary>
        public bool Januar { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Januar); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Januar : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Januar; InvokePropertyChanged(nameof(Januar)); AsString = ""; } }
        public bool Februar { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Februar); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Februar : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Februar; InvokePropertyChanged(nameof(Februar)); AsString = ""; } }
        public bool März { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.März); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.März : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.März; InvokePropertyChanged(nameof(März)); AsString = ""; } }
        public bool April { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.April); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.April : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.April; InvokePropertyChanged(nameof(April)); AsString = ""; } }
        public bool Mai { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Mai); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Mai : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Mai; InvokePropertyChanged(nameof(Mai)); AsString = ""; } }
        public bool Juni { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Juni); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Juni : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Juni; InvokePropertyChanged(nameof(Juni)); AsString = ""; } }
        public bool Juli { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Juli); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Juli : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Juli; InvokePropertyChanged(nameof(Juli)); AsString = ""; } }
        public bool August { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.August); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.August : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.August; InvokePropertyChanged(nameof(August)); AsString = ""; } }
        public bool September { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.September); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.September : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.September; InvokePropertyChanged(nameof(September)); AsString = ""; } }
        public bool Oktober { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Oktober); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Oktober : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Oktober; InvokePropertyChanged(nameof(Oktober)); AsString = ""; } }
        public bool November { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.November); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.November : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.November; InvokePropertyChanged(nameof(November)); AsString = ""; } }
        public bool Dezember { get => monthsOfTheYear.HasFlag(TaskTriggerEnums.MonthsOfTheYear.Dezember); set { monthsOfTheYear = value ? monthsOfTheYear | TaskTriggerEnums.MonthsOfTheYear.Dezember : monthsOfTheYear & ~TaskTriggerEnums.MonthsOfTheYear.Dezember; InvokePropertyChanged(nameof(Dezember)); AsString = ""; } }
        /// <summary>The setter ignores the value and only raises PropertyChanged.</summary>
        public string AsString { get => ToString(); set => InvokePropertyChanged(nameof(AsString)); }
        /// <summary>The chosen months' names, for example "März, Oktober"; none gives "".</summary>
        public override string ToString() => monthsOfTheYear == 0 ? "" : monthsOfTheYear.ToString();
        /// <summary>
        /// Returns the current flags value, which holds every chosen month at once.
        /// </summary>
        public TaskTriggerEnums.MonthsOfTheYear GetMonthOfTheYear() => monthsOfTheYear;
        /// <summary>
        /// Assigns the field directly and bypasses the month setters, so no PropertyChanged is
        /// raised for any month or for AsString, and views bound to this model are not told of the
        /// change.
        /// </summary>
        public void SetMonthOfTheYear(TaskTriggerEnums.MonthsOfTheYear month) => monthsOfTheYear = month;
    }
}
