/*
 * Holds which weeks of a month are chosen as one TaskTriggerEnums.WhichWeek flags value behind
 * five bindable switches. Each setter changes one bit, raises its own change, then assigns
 * AsString, whose setter ignores the value and only raises the AsString change. A new model starts
 * at zero with no weeks chosen.
 */
using AbCommons.ViewModels;
using StartupLogic;
using StartupStar.Helper;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    public class WeekOfMonthModel : BaseViewModel
    {
        private TaskTriggerEnums.WhichWeek _whichWeek;
        public bool First { get => _whichWeek.HasFlag(TaskTriggerEnums.WhichWeek.First); set { _whichWeek = value ? _whichWeek | TaskTriggerEnums.WhichWeek.First : _whichWeek & ~TaskTriggerEnums.WhichWeek.First; InvokePropertyChanged(nameof(First)); AsString = ""; } }
        public bool Second { get => _whichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Second); set { _whichWeek = value ? _whichWeek | TaskTriggerEnums.WhichWeek.Second : _whichWeek & ~TaskTriggerEnums.WhichWeek.Second; InvokePropertyChanged(nameof(Second)); AsString = ""; } }
        public bool Third { get => _whichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Third); set { _whichWeek = value ? _whichWeek | TaskTriggerEnums.WhichWeek.Third : _whichWeek & ~TaskTriggerEnums.WhichWeek.Third; InvokePropertyChanged(nameof(Third)); AsString = ""; } }
        public bool Fourth { get => _whichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Fourth); set { _whichWeek = value ? _whichWeek | TaskTriggerEnums.WhichWeek.Fourth : _whichWeek & ~TaskTriggerEnums.WhichWeek.Fourth; InvokePropertyChanged(nameof(Fourth)); AsString = ""; } }
        public bool Last { get => _whichWeek.HasFlag(TaskTriggerEnums.WhichWeek.Last); set { _whichWeek = value ? _whichWeek | TaskTriggerEnums.WhichWeek.Last : _whichWeek & ~TaskTriggerEnums.WhichWeek.Last; InvokePropertyChanged(nameof(Last)); AsString = ""; } }
        public string AsString { get => ToString(); set => InvokePropertyChanged(nameof(AsString)); }
        /// <summary>
        /// Lists the ordinal weeks in fixed order, then appends the translated text for
        /// Schedule.LastWeek with no separator added. For example, First, Third and Last on gives
        /// "1. 3. " followed by that text, and nothing on gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return (First ? "1. " : "") + (Second ? "2. " : "") + (Third ? "3. " : "") + (Fourth ? "4. " : "")
                + (Last ? LanguageHelper.GetString("Schedule.LastWeek") : "");
        }
        public TaskTriggerEnums.WhichWeek GetWhichWeek() => _whichWeek;
        /// <summary>
        /// Replaces the whole value without raising any PropertyChanged, so views bound to this
        /// model are not told of the change.
        /// </summary>
        public void SetWhichWeek(TaskTriggerEnums.WhichWeek weeks) => _whichWeek = weeks;
    }
}
