/*
 * Keeps a set of weekdays as one TaskTriggerEnums.DaysOfTheWeek flags value and exposes each day
 * as a bindable bool. Each day setter sets or clears only its own bit, raises its own change, then
 * assigns AsString so the bound summary is read again. SetDaysOfTheWeek and GetDaysOfTheWeek move
 * the whole flags value in and out at once.
 */
using AbCommons.ViewModels;
using StartupLogic;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    public class DaysOfWeekModel : BaseViewModel
    {
        /// <summary>
        /// Single backing store for all seven day properties.
        /// </summary>
        private TaskTriggerEnums.DaysOfTheWeek _daysOfTheWeek;
        public bool Mo
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Monday);
            set
            {
                // True ORs the Monday bit in and false ANDs with its complement. For example, with
                // Monday and Friday set, assigning false leaves only Friday. Assigning an
                // unchanged value still raises both notifications.
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Monday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Monday;
                InvokePropertyChanged(nameof(Mo));
                AsString = "";
            }
        }
        public bool Di
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Tuesday);
            set
            {
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Tuesday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Tuesday;
                InvokePropertyChanged(nameof(Di));
                AsString = "";
            }
        }
        public bool Mi
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Wednesday);
            set
            {
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Wednesday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Wednesday;
                InvokePropertyChanged(nameof(Mi));
                AsString = "";
            }
        }
        public bool Do
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Thursday);
            set
            {
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Thursday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Thursday;
                InvokePropertyChanged(nameof(Do));
                AsString = "";
            }
        }
        public bool Fr
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Friday);
            set
            {
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Friday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Friday;
                InvokePropertyChanged(nameof(Fr));
                AsString = "";
            }
        }
        public bool Sa
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Saturday);
            set
            {
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Saturday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Saturday;
                InvokePropertyChanged(nameof(Sa));
                AsString = "";
            }
        }
        public bool So
        {
            get => _daysOfTheWeek.HasFlag(TaskTriggerEnums.DaysOfTheWeek.Sunday);
            set
            {
                _daysOfTheWeek = value ? _daysOfTheWeek | TaskTriggerEnums.DaysOfTheWeek.Sunday : _daysOfTheWeek & ~TaskTriggerEnums.DaysOfTheWeek.Sunday;
                InvokePropertyChanged(nameof(So));
                AsString = "";
            }
        }
        /// <summary>
        /// The getter rebuilds the text from ToString on every read. The setter discards its value
        /// and only raises the change, which is how the day setters refresh it.
        /// </summary>
        public string AsString
        {
            get => ToString();
            set => InvokePropertyChanged(nameof(AsString));
        }

        /// <summary>
        /// Joins the selected days in a fixed Monday-to-Sunday order. For example, Mo, Fr and So
        /// set gives "Mo, Fr, So", and no day set gives an empty string.
        /// </summary>
        public override string ToString() => (Mo ? "Mo, " : "") + (Di ? "Di, " : "") + (Mi ? "Mi, " : "") + (Do ? "Do, " : "") + (Fr ? "Fr, " : "") + (Sa ? "Sa, " : "") + (So ? "So" : "");

        /// <summary>
        /// Replaces all days at once but raises no property change, so bound views are not told by
        /// this call.
        /// </summary>
        public void SetDaysOfTheWeek(TaskTriggerEnums.DaysOfTheWeek weekdays)
        {
            _daysOfTheWeek = weekdays;
        }


        public TaskTriggerEnums.DaysOfTheWeek GetDaysOfTheWeek() => _daysOfTheWeek;
    }
}
