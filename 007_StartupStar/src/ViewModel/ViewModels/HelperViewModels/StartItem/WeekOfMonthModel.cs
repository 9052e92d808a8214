using AbCommons.ViewModels;
using StartupLogic;
using StartupStar.Helper;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    /// <summary>
    /// Week choices are kept as flags in one enum value, and each setter also raises a change for
    /// AsString.
    /// </summary>
    public class WeekOfMonthModel : BaseViewModel
    {
        private TaskTriggerEnums.WhichWeek _wichWeek;
        public bool First { get => _wichWeek.HasFlag(TaskTriggerEnums.WhichWeek.First); set { _wichWeek = value ? _wichWeek | TaskTriggerEnums.WhichWeek.First : _wichWeek & ~TaskTriggerEnums.WhichWeek.First; InvokePropertyChanged(nameof(First)); AsString = ""; } }
        public bool Second { get => _wichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Second); set { _wichWeek = value ? _wichWeek | TaskTriggerEnums.WhichWeek.Second : _wichWeek & ~TaskTriggerEnums.WhichWeek.Second; InvokePropertyChanged(nameof(Second)); AsString = ""; } }
        public bool Third { get => _wichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Third); set { _wichWeek = value ? _wichWeek | TaskTriggerEnums.WhichWeek.Third : _wichWeek & ~TaskTriggerEnums.WhichWeek.Third; InvokePropertyChanged(nameof(Third)); AsString = ""; } }
        public bool Fourth { get => _wichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Fourth); set { _wichWeek = value ? _wichWeek | TaskTriggerEnums.WhichWeek.Fourth : _wichWeek & ~TaskTriggerEnums.WhichWeek.Fourth; InvokePropertyChanged(nameof(Fourth)); AsString = ""; } }
        public bool Last { get => _wichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Last); set { _wichWeek = value ? _wichWeek | TaskTriggerEnums.WhichWeek.Last : _wichWeek & ~TaskTriggerEnums.WhichWeek.Last; InvokePropertyChanged(nameof(Last)); AsString = ""; } }
        public string AsString { get => ToString(); set => InvokePropertyChanged(nameof(AsString)); }
        public override string ToString()
        {
            return (First ? "1. " : "") + (Second ? "2. " : "") + (Third ? "3. " : "") + (Fourth ? "4. " : "")
                + (Last ? LanguageHelper.GetString("Schedule.LastWeek") : "");
        }
        public TaskTriggerEnums.WhichWeek GetWhichWeek() => _wichWeek;
        /// <summary>
        /// Replaces all flags without raising change events, so bound controls are not told.
        /// </summary>
        public void SetWhichWeek(TaskTriggerEnums.WhichWeek weeks) => _wichWeek = weeks;
    }
}
