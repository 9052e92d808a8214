/*
 * Edit model for one startup item: name, executable path, arguments, location (registry, autostart
 * folder or task scheduler) and, for the task scheduler, the trigger kind and its schedule
 * settings. SetData fills the properties from an existing IAutostartEntry, and the commands and
 * bindings then change them. GetEntry turns the current state into a new entry, which Update then
 * creates. The setters keep paired bool properties in step and tie admin rights to the location:
 * admin is only kept with the task scheduler, and choosing admin moves the item there.
 */
using AbCommons.Commands;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Collections.Generic;
using AbCommons.ViewModels;
using MinoDor;
using StartupLogic;
using StartupStar.Model.Enum;
using StartupStar.Model;
using System.Text.Json.Serialization;
using System.Windows.Media.Effects;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    public class ItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Picks the monthly trigger form in GetEntry: true builds a day-of-month trigger and false
        /// a weekday-in-week-of-month trigger. It starts true, and SetData changes it only for a
        /// MonthlyDowTaskTrigger.
        /// </summary>
        private bool _monthlyOnDays = true;
        private string _name;

        private string _path;

        private string _parameter;

        private bool _asAdmin ;

        private bool _forAll;

        /// <summary>
        /// True until SetData loads an existing entry, which sets it false.
        /// </summary>
        private bool _newItem = true;

        private Location _selectedLocation = Location.TaskScheduler;

        private StartType _startType;

        private int _delay;
        /// <summary>
        /// Both intervals start at 1. GetEntry passes them through Convert.ToInt16, which throws
        /// OverflowException outside the Int16 range.
        /// </summary>
        private int _repeatDays = 1;
        private int _repeatWeeks = 1;

        private MonthOfYearModel _monthsOfTheYear  = new MonthOfYearModel() { Januar = true, Februar = false };

        /// <summary>
        /// These are two separate day sets: the month one feeds the weekday-of-month trigger and
        /// the week one the weekly trigger. Each starts with Monday set and Tuesday cleared.
        /// </summary>
        private DaysOfWeekModel _daysOfWeekForMonth = new DaysOfWeekModel() { Mo = true, Di = false };
        private DaysOfWeekModel _daysOfWeekForWeek = new DaysOfWeekModel() { Mo = true, Di = false };

        private WeekOfMonthModel _weekOfTheMonth = new WeekOfMonthModel() { First = true, Second = false };
        private DaysOfMonthModel _daysOfMonth = new DaysOfMonthModel() { D1 = true, D2 = false };
        
        private bool _warn;

        /// <summary>
        /// Defaults to the moment this model is created; SetData overwrites it only for task
        /// scheduler entries.
        /// </summary>
        private DateTime _startDate = DateTime.Now;

        /// <summary>
        /// New item: only the commands are set, and every field keeps its initial value.
        /// </summary>
        public ItemViewModel()
        {
            SetCommands();
        }

        /// <summary>
        /// Loads an existing entry. A null entry makes SetData return at once, which gives the same
        /// state as a new item.
        /// </summary>
        public ItemViewModel(IAutostartEntry autostartEntry)
        {
            SetCommands();
            SetData(autostartEntry);
        }

        private void SetCommands()
        {
            // Each trigger command also sets the task scheduler location. Setting that location
            // leaves AsAdmin as it is.
            StartTypToMonthly = new RelayCommand(o =>
            {
                SelectedLocation = Location.TaskScheduler;
                StartType = StartType.TaskMonthly;
            });

            StartTypToWeekly = new RelayCommand(o =>
            {
                SelectedLocation = Location.TaskScheduler;
                StartType = StartType.TaskWeekly;
            });

            StartTypToDaily = new RelayCommand(o =>
            {
                SelectedLocation = Location.TaskScheduler;
                StartType = StartType.TaskDaily;
            });

            StartTypToLogon = new RelayCommand(o =>
            {
                SelectedLocation = Location.TaskScheduler;
                StartType = StartType.TaskLogon;
            });

            StartTypToBoot = new RelayCommand(o =>
            {
                SelectedLocation = Location.TaskScheduler;
                StartType = StartType.TaskBoot;
            });

            StartTypeToTaskSchedulerCommand = new RelayCommand(o => { SelectedLocation = Location.TaskScheduler;  });
            StartTypeToRegistryCommand = new RelayCommand(o => { SelectedLocation = Location.Registry; });
            StartTypeToAutostartFolderCommand = new RelayCommand(o => { SelectedLocation = Location.Autostart; });

            OpenExeSearcherCommand = new RelayCommand(o =>
            {
                // ShowDialog returns a nullable bool, so only an explicit true goes on. Cancelling
                // leaves the path and the warning unchanged.
                OpenFileDialog dialog = new OpenFileDialog {Filter = @"Programme |*.exe", Title = @"Wähle ein Programm:"};
                if (dialog.ShowDialog() == true)
                {
                    ExePath = dialog.FileName;

                    // GoForward has no setter, so its change is raised here by hand. Clearing Warn
                    // then refreshes the path colour and the icon visibility.
                    InvokePropertyChanged(nameof(GoForward));
                    Warn = false;
                }
            });
        }

        /// <summary>
        /// Hides the base member with new; true once any executable path is set.
        /// </summary>
        public new bool GoForward => !String.IsNullOrEmpty(ExePath);

        public bool Warn
        {
            // True only while the flag is set and no path is set, so a path entered by any route
            // hides the warning even if the flag stays true.
            get => _warn && string.IsNullOrEmpty(ExePath);
            set
            {
                SetProperty(ref _warn, value);
                InvokePropertyChanged(nameof(WarningPathColor));
                InvokePropertyChanged(nameof(WarnIconVisibility));
            }
        }

        /// <summary>
        /// Brushes are looked up by resource key on each read. A missing key makes TryFindResource
        /// return null, so the cast gives a null brush.
        /// </summary>
        [JsonIgnore] public SolidColorBrush WarningPathColor => Warn ? (SolidColorBrush)Application.Current.TryFindResource("StartupStar.Red") : (SolidColorBrush)Application.Current.TryFindResource("StartupStar.DarkBlue");
        [JsonIgnore] public Visibility WarnIconVisibility => Warn ? Visibility.Visible : Visibility.Collapsed;

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        public string ExePath
        {
            get => _path;
            set
            {
                SetProperty(ref _path, value);
                // ExeName is derived from _path, so its change must follow every path change.
                InvokePropertyChanged(nameof(ExeName));
            }
        }

        public string ExeName
        {
            // Strips double quotes first, so a quoted "C:\Tools\app.exe" yields app.exe. A null or
            // empty path yields an empty string.
            get => !string.IsNullOrEmpty(_path) ? new FileInfo(_path.Replace("\"", "")).Name : "";
            // The value is ignored; assigning only raises the change.
            set => InvokePropertyChanged(nameof(ExeName));
        }

        public string Parameter { get => _parameter; set => SetProperty(ref _parameter, value); }

        public bool AsAdmin
        {
            get => _asAdmin;
            set
            {
                // AsAdmin and AsNoAdmin are two views of _asAdmin. Setting one writes the field
                // and then sets the other, whose guard finds the field already matches and only
                // raises its change, so the pair ends in step without looping.
                if (_asAdmin != value) _asAdmin = value;
                AsNoAdmin = !value;
                // Choosing admin switches the location to the task scheduler. The SelectedLocation
                // setter clears admin only for registry and autostart, so the two setters do not
                // undo each other.
                if (AsAdmin && SelectedLocation != Location.TaskScheduler) SelectedLocation = Location.TaskScheduler; 
                InvokePropertyChanged(nameof(AsAdmin));
            }
        }

        public bool AsNoAdmin
        {
            get => !_asAdmin;
            set
            {
                // This side goes through AsAdmin only when the field disagrees with the request,
                // so the location rule also applies when a view sets it.
                if (_asAdmin == value) AsAdmin = !value;
                InvokePropertyChanged(nameof(AsNoAdmin));
            }
        }

        public bool ForAll
        {
            get => _forAll;
            set
            {
                // Same pairing as the admin pair, without the location rule. GetEntry uses ForAll
                // to choose all users instead of the current user.
                if (_forAll != value) _forAll = value;
                NotForAll = !value;
                InvokePropertyChanged(nameof(ForAll));
            }
        }

        public bool NotForAll
        {
            get => !_forAll;
            set
            {
                if (_forAll == value) ForAll = !value;
                InvokePropertyChanged(nameof(NotForAll));
            }
        }
        public bool MonthlyOnDays
        {
            get => _monthlyOnDays;
            set
            {
                // Same pairing again, for the two monthly modes.
                if (_monthlyOnDays != value) _monthlyOnDays = value;
                NotMonthlyOnDays = !value;
                InvokePropertyChanged(nameof(MonthlyOnDays));
            }
        }

        public bool NotMonthlyOnDays
        {
            get => !_monthlyOnDays;
            set
            {
                if (_monthlyOnDays == value) MonthlyOnDays = !value;
                InvokePropertyChanged(nameof(NotMonthlyOnDays));
            }
        }

        public bool NewItem { get => _newItem; set => SetProperty(ref _newItem, value); }

        public Location SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                // GetEntry passes no admin flag for registry or autostart folder entries, so admin
                // is switched off for those locations.
                _selectedLocation = value;
                if (_selectedLocation == Location.Registry || _selectedLocation == Location.Autostart)
                {
                    AsAdmin = false;
                }
                InvokePropertyChanged(nameof(SelectedLocation));
                // The visibility depends on the location, and reading it also raises BlurEffect,
                // so both refresh here.
                InvokePropertyChanged(nameof(TaskSchedulerDetailsVisibility));
            }
        }

        public StartType StartType
        {
            get => _startType;
            set
            {
                SetProperty(ref _startType, value);
                InvokePropertyChanged(nameof(TaskSchedulerDetailsVisibility));
            }
        }

        public int Delay
        {
            get => _delay;
            set => SetProperty(ref _delay, value);
        }
        public int RepeatDays
        {
            get => _repeatDays;
            set => SetProperty(ref _repeatDays, value);
        }
        
        public int RepeatWeeks
        {
            get => _repeatWeeks;
            set => SetProperty(ref _repeatWeeks, value);
        }

        public MonthOfYearModel MonthsOfTheYear
        {
            get => _monthsOfTheYear;
            set => SetProperty(ref _monthsOfTheYear, value);
        }

        public DaysOfWeekModel DaysOfWeekForMonth
        {
            get => _daysOfWeekForMonth;
            set => SetProperty(ref _daysOfWeekForMonth, value);
        }
        public DaysOfWeekModel DaysOfWeekForWeek
        {
            get => _daysOfWeekForWeek;
            set => SetProperty(ref _daysOfWeekForWeek, value);
        }


        public WeekOfMonthModel WeekOfTheMonth
        {
            get => _weekOfTheMonth;
            set => SetProperty(ref _weekOfTheMonth, value);
        }

        public DaysOfMonthModel DaysOfMonth
        {
            get => _daysOfMonth;
            set => SetProperty(ref _daysOfMonth, value);
        }

        public DateTime StartDate
        {
            get => _startDate;
            set => SetProperty(ref _startDate, value);
        }

        [JsonIgnore] public ICommand StartTypToMonthly { get; private set; }

        [JsonIgnore] public ICommand StartTypToWeekly { get; private set; }

        [JsonIgnore] public ICommand StartTypToDaily { get; private set; }

        [JsonIgnore] public ICommand StartTypToLogon { get; private set; }

        [JsonIgnore] public ICommand StartTypToBoot { get; private set; }

        [JsonIgnore] public ICommand StartTypeToRegistryCommand { get; private set; }

        [JsonIgnore] public ICommand StartTypeToTaskSchedulerCommand { get; private set; }

        [JsonIgnore] public ICommand StartTypeToAutostartFolderCommand { get; private set;}
        [JsonIgnore] public ICommand OpenExeSearcherCommand { get; private set; }

        [JsonIgnore] public Visibility TaskSchedulerDetailsVisibility
        {
            get {
                // Raising BlurEffect inside the getter means every read of the visibility also
                // prompts views to read the blur again.
                InvokePropertyChanged(nameof(BlurEffect));
                // Visible when the item is not in the task scheduler, Hidden when it is.
                if (_selectedLocation != Location.TaskScheduler)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            } 
        }

        [JsonIgnore] public BlurEffect BlurEffect
        {
            get
            {
                if (_selectedLocation != Location.TaskScheduler)
                {
                    // A new effect on each read while the item is not in the task scheduler; null
                    // means no blur.
                    return new BlurEffect();
                }

                return null;
            }
        }

        /// <summary>
        /// Order matters here: the location is set first, then StartType from the location or the
        /// trigger's runtime type, and the type-specific settings last, once StartType is known.
        /// </summary>
        private void SetData(IAutostartEntry autostartEntry)
        {
            if (autostartEntry == null)
            {
                return;
            }

            Name = autostartEntry.Name;
            ExePath = autostartEntry.Path;
            Parameter = autostartEntry.Arguments;

            SelectedLocation = autostartEntry.Location;

            // These two locations have no trigger, so StartType simply names the location.
            if (autostartEntry.Location == Location.Autostart)
            {
                StartType = StartType.AutoStart;
            }

            if (autostartEntry.Location == Location.Registry)
            {
                StartType = StartType.Registry;
            }

            if (autostartEntry.Location == Location.TaskScheduler)
            {
                // The trigger is tested against each trigger class in turn. The tests are
                // independent, so if none matches, StartType keeps its previous value.
                var entry = (autostartEntry as TaskSchedulerEntry);
                if (entry.GeTaskTrigger() is BootTaskTrigger)
                {
                    StartType = StartType.TaskBoot;
                }
                if (entry.GeTaskTrigger() is LogonTaskTrigger)
                {
                    StartType = StartType.TaskLogon;
                }
                if (entry.GeTaskTrigger() is WeeklyTaskTrigger)
                {
                    StartType = StartType.TaskWeekly;
                }
                if (entry.GeTaskTrigger() is DailyTaskTrigger)
                {
                    StartType = StartType.TaskDaily;
                }
                // Both monthly trigger classes map to TaskMonthly; further down, MonthlyOnDays
                // tells them apart.
                if (entry.GeTaskTrigger() is MonthlyTaskTrigger || entry.GeTaskTrigger() is MonthlyDowTaskTrigger)
                {
                    StartType = StartType.TaskMonthly;
                }

                StartDate = (autostartEntry as TaskSchedulerEntry).DateTime;
            }

            // Admin is read only when the entry's AutorunType is TaskScheduler and is false
            // otherwise. This runs after SelectedLocation is set, so a true value meets the task
            // scheduler location and switches nothing.
            AsAdmin = autostartEntry != null && autostartEntry.AutorunType == AutorunType.TaskScheduler && (autostartEntry as TaskSchedulerEntry).AsAdmin;
            ForAll = autostartEntry.StartUser == StartUser.AllUsers;
            // Marks the model as loaded from an existing item.
            NewItem = false;

            if (StartType == StartType.TaskBoot)
            {
                // Delay is held in whole minutes, and the cast truncates TotalMinutes. For
                // example, a 90-second delay loads as 1.
                Delay = (int)((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as BootTaskTrigger)
                    .GetDelay().TotalMinutes;
            }

            if (StartType == StartType.TaskLogon)
            {
                Delay = (int)((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as LogonTaskTrigger)
                    .GetDelay().TotalMinutes;
            }

            if (StartType == StartType.TaskDaily)
            {
                RepeatDays = ((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as DailyTaskTrigger).GetDaysInterval();
            }

            if (StartType == StartType.TaskWeekly)
            {
                // The existing DaysOfWeekModel is filled in place rather than replaced, so the
                // DaysOfWeekForWeek property raises no change.
                DaysOfWeekForWeek.SetDaysOfTheWeek(((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as WeeklyTaskTrigger).GetDaysOfTheWeek());
                RepeatWeeks = ((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as WeeklyTaskTrigger).GetWeeksInterval();
            }

            if (StartType == StartType.TaskMonthly)
            {
                if ((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() is MonthlyDowTaskTrigger)
                {
                    // Only this branch clears MonthlyOnDays; the day-of-month branch leaves it at
                    // its current value.
                    MonthlyOnDays = false;
                    MonthsOfTheYear.SetMonthOfTheYear(((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as MonthlyDowTaskTrigger).GetMonthsOfTheYear());
                    WeekOfTheMonth.SetWhichWeek(((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as MonthlyDowTaskTrigger).GetWhichWeek());
                    DaysOfWeekForMonth.SetDaysOfTheWeek(((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as MonthlyDowTaskTrigger).GetDaysOfTheWeek());
                }
                else
                {
                    MonthsOfTheYear.SetMonthOfTheYear(((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as MonthlyTaskTrigger).GetMonthsOfTheYear());
                    DaysOfMonth.SetDays(((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as MonthlyTaskTrigger).GetDaysOfMonth());
                    // The last day of the month is a separate flag next to the numbered days.
                    DaysOfMonth.LastDay = ((autostartEntry as TaskSchedulerEntry).GeTaskTrigger() as MonthlyTaskTrigger).GetRunOnLastDayOfMonth();
                }
            }
        }

        /// <summary>
        /// A blank Name falls back to the executable's file name, written back to Name; for
        /// example, C:\Tools\app.exe gives app.exe. The result stays null unless SelectedLocation
        /// matches one of the three branches.
        /// </summary>
        public IAutostartEntry GetEntry()
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = Path.GetFileName(ExePath);
            }
            
            IAutostartEntry autostartEntry = null;

            if (SelectedLocation == Location.Registry)
            {
                // No admin flag is passed for registry or autostart folder entries.
                autostartEntry = RegistryEntry.CreateEntry(ForAll? StartUser.AllUsers : StartUser.ActualUser, ExePath, Parameter, Name);
            }

            if (SelectedLocation == Location.Autostart)
            {
                autostartEntry = AutostartFolderEntry.CreateEntry(ForAll ? StartUser.AllUsers : StartUser.ActualUser, ExePath, Parameter, Name);
            }

            if (SelectedLocation == Location.TaskScheduler)
            {
                // The branches below pick a single trigger by StartType, and the list holds just
                // that one.
                List<ITaskTrigger> taskTriggers = new List<ITaskTrigger>();

                ITaskTrigger trigger = null;
                if (StartType == StartType.TaskBoot)
                {
                    // The delay in minutes becomes a TimeSpan; for example, 5 gives 00:05:00.
                    trigger = new BootTaskTrigger();
                    (trigger as BootTaskTrigger).SetDelay(new TimeSpan(0, 0, Delay, 0));

                }
                if (StartType == StartType.TaskLogon)
                {
                    trigger = new LogonTaskTrigger();
                    (trigger as LogonTaskTrigger).SetDelay(new TimeSpan(0, 0, Delay, 0));

                }
                if (StartType == StartType.TaskDaily)
                {
                    trigger = new DailyTaskTrigger();
                    (trigger as DailyTaskTrigger).SetDaysInterval(Convert.ToInt16(RepeatDays));
                }
                if (StartType == StartType.TaskWeekly)
                {
                    trigger = new WeeklyTaskTrigger();
                    (trigger as WeeklyTaskTrigger).SetWeeksInterval(Convert.ToInt16(RepeatWeeks));
                    // The bits come from literal values, not enum members: Sunday is 0x1, Monday
                    // 0x2, up to Saturday 0x40. For example, Monday and Friday checked gives 0x2 |
                    // 0x20 = 0x22.
                    var days = (TaskTriggerEnums.DaysOfTheWeek)((DaysOfWeekForWeek.Mo ? 0x2 : 0) | (DaysOfWeekForWeek.Di ? 0x4 : 0)
                                               | (DaysOfWeekForWeek.Mi ? 0x8 : 0) | (DaysOfWeekForWeek.Do ? 0x10 : 0)
                                               | (DaysOfWeekForWeek.Fr ? 0x20 : 0) | (DaysOfWeekForWeek.Sa ? 0x40 : 0)
                                               | (DaysOfWeekForWeek.So ? 0x1 : 0));
                    (trigger as WeeklyTaskTrigger).SetDaysOfTheWeeks(days);
                    System.Console.WriteLine(days);
                }

                if (StartType == StartType.TaskMonthly)
                {
                    // True uses numbered days of the month plus the last-day flag. False uses
                    // chosen weekdays in chosen weeks of the month.
                    if (MonthlyOnDays)
                    {
                        trigger = new MonthlyTaskTrigger();
                        (trigger as MonthlyTaskTrigger).SetDaysOfMonth(DaysOfMonth.GetDays());
                        (trigger as MonthlyTaskTrigger).SetMonthsOfYear(MonthsOfTheYear.GetMonthOfTheYear());
                        (trigger as MonthlyTaskTrigger).SetRunOnLastDayOfMonth(DaysOfMonth.LastDay);
                    }
                    else
                    {
                        trigger = new MonthlyDowTaskTrigger();
                        // Same literal bit mapping as the weekly branch, read from
                        // DaysOfWeekForMonth.
                        var days = (TaskTriggerEnums.DaysOfTheWeek)((DaysOfWeekForMonth.Mo ? 0x2 : 0) | (DaysOfWeekForMonth.Di ? 0x4 : 0)
                                                   | (DaysOfWeekForMonth.Mi ? 0x8 : 0) | (DaysOfWeekForMonth.Do ? 0x10 : 0)
                                                   | (DaysOfWeekForMonth.Fr ? 0x20 : 0) | (DaysOfWeekForMonth.Sa ? 0x40 : 0)
                                                   | (DaysOfWeekForMonth.So ? 0x1 : 0));
                        (trigger as MonthlyDowTaskTrigger).SetDaysOfWeek(days);
                        (trigger as MonthlyDowTaskTrigger).SetWhichWeeks(WeekOfTheMonth.GetWhichWeek());
                        (trigger as MonthlyDowTaskTrigger).SetRunOnLastWeekOfMonth(WeekOfTheMonth.Last);
                        (trigger as MonthlyDowTaskTrigger).SetMonthsOfYear(MonthsOfTheYear.GetMonthOfTheYear());
                    }
                }
                taskTriggers.Add(trigger);
                // Combines the user scope, name, path, arguments, admin flag, the trigger list and
                // StartDate into the task entry.
                autostartEntry = new TaskSchedulerEntry(ForAll ? StartUser.AllUsers : StartUser.ActualUser, Name, "", true, ExePath, Parameter, AsAdmin, taskTriggers, StartDate);
            }
            return autostartEntry;
        }

        public void Update()
        {
            try
            {
                // A null entry creates nothing. Any exception from building or creating is logged
                // rather than rethrown, and is lost if no log is set.
                GetEntry()?.Create();
            }
            catch (Exception e)
            {
                AbstractApplication.Log?.Error(@"Error while updating a startup item", e);
            }
        }
    }
}
