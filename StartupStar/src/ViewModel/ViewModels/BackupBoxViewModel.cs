/*
 * Backs a restore panel: it reads backup dates from BackupController, lets the user pick one from
 * a button's context menu, and recovers changes since either the moment this view model was
 * created or the picked date. The date list shown to the user has today at index 0 followed by
 * GetTimes, so SelectedDateTimeIndex maps index n above 0 to GetTimes[n - 1]. Getters recompute
 * from the controller on every read, and most setters only raise change notifications. Update
 * pushes all of them to the UI thread, and the static This field lets other code reach the latest
 * instance.
 */
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using MinoDor;
using LordaNia;
using LordaNia.Model;
using AbNotification;
using AbNotification.Interface;
using StartupStar.Controller;
using StartupStar.Helper;
using StartupStar.ViewModel.ViewModels.HelperViewModels.BackupCenter;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace StartupStar.ViewModel.ViewModels
{
    public class BackupBoxViewModel : BaseViewModel
    {
        /// <summary>
        /// Set at the end of the constructor, so it refers to the most recently constructed
        /// instance.
        /// </summary>
        public static BackupBoxViewModel This;

        /// <summary>
        /// Captured once in the constructor; the "from start" restore recovers everything since
        /// this moment.
        /// </summary>
        private readonly DateTime _startDateTime;
        private static readonly NotificationManager _notificationsManager = AbstractApplication.NotificationManager;
        private DateTime? _selectedDateTime;
        private bool _restoreFromDate;
        private Button _btnDateTimePicker;
        private int _selectedDateTimeIndex;

        public DateTime SelectedDateTime
        {
            // Falls back to today at midnight until a date is assigned.
            get => _selectedDateTime ?? DateTime.Today;
            set
            {
                _selectedDateTime = value;
                InvokePropertyChanged();
                // The assigned value is ignored; this only triggers a re-read, which recomputes
                // the text from the new date.
                SelectedDateFullText = "";
            }
        }

        public List<DateTime> GetTimes
        {
            get
            {
                // Each read calls the controller again; the returned list is reversed in place,
                // and lists with zero or one entry are left as they are.
                var getTimes = BackupController.GeTimes();
                if (getTimes != null && getTimes.Count > 1)
                    getTimes.Reverse(0, getTimes.Count);
                return getTimes;
            }
            // The setter discards its value and only raises a notification, so bindings re-read
            // the getter.
            set => InvokePropertyChanged();
        }

        public List<string> GetTimesToString
        {
            get
            {
                var list = new List<string>();
                var getTimes = GetTimes;
                // Today always takes index 0, which shifts every GetTimes entry by one;
                // SelectedDateTimeIndex depends on this offset.
                list.Add(DateTime.Today.ToString("dd.MM.yyyy"));
                foreach (var dateTime in getTimes)
                {
                    list.Add(dateTime.ToString("dd.MM.yyyy"));
                }

                return list;
            }
            set => InvokePropertyChanged();
        }

        public string SelectedDateFullText
        {
            get
            {
                // The count covers modifications since the selected date and is appended in
                // parentheses with the localized word, such as "(3 Modifications)" in English.
                var count = BackupController.GetCountSince(SelectedDateTime);
                return SelectedDateTime.ToString("dd.MM.yyyy") + $@" ({count} {LanguageHelper.GetString("Modifications")})";
            }
            set => InvokePropertyChanged();
        }

        public string SelectedDateShortText
        {
            get => SelectedDateTime.ToString("dd.MM.yyyy");
            set => InvokePropertyChanged();
        }

        /// <summary>
        /// Both radio properties share one field, so only one of them can be true. Setting
        /// RestoreFromStart to true stores false, which turns RestorFromDate off.
        /// </summary>
        public bool RestoreFromStart
        {
            get => !_restoreFromDate;
            set => SetProperty(ref _restoreFromDate, !value);
        }

        public bool RestorFromDate
        {
            get => _restoreFromDate;
            set => SetProperty(ref _restoreFromDate, value);
        }

        public BackupBoxViewModel()
        {
            _startDateTime = DateTime.Now;
            OpenDateTimePickerCommand = new RelayCommandGeneric<Button>(OpenDateTimePicker);
            RestoreCommad = new RelayCommand(Restore);
            // The full text contains a localized word, so a language change must refresh it.
            AbstractApplication.Language.LanguageChanged += Language_LanguageChanged;
            This = this;
        }

        private void Language_LanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(SelectedDateFullText));
        }

        public ICommand OpenDateTimePickerCommand { get; }

        private void OpenDateTimePicker(Button obj)
        {
            if (obj != null)
            {
                // Kept so SelectedDateTimeIndex can close this menu after a date is picked.
                _btnDateTimePicker = obj;
                _btnDateTimePicker.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _btnDateTimePicker.ContextMenu.PlacementTarget = _btnDateTimePicker;
                _btnDateTimePicker.ContextMenu.IsOpen = true;
            }
        }

        public ICommand RestoreCommad { get; }

        private void Restore(object obj)
        {
            // Recovery runs synchronously on the calling thread before the notification and the
            // list refresh are queued to the GUI thread.
            BackupController.RecoverSince(RestoreFromStart ? _startDateTime : SelectedDateTime);
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                var restoreFinishedNotification = new RestoreFinishedNotification();
                _notificationsManager.AddNotification(restoreFinishedNotification, 6000, 0);
                // Re-reads the date list so it matches the controller after recovery.
                InvokePropertyChanged(nameof(GetTimesToString));
            });
        }

        public int SelectedDateTimeIndex
        {
            get => _selectedDateTimeIndex;
            set
            {
                // Re-selecting the current index does nothing, so the menu is neither recomputed
                // nor closed again.
                if (value == SelectedDateTimeIndex)
                    return;
                _selectedDateTimeIndex = value;
                // For example, index 2 selects GetTimes[1], the second entry of the reversed list;
                // index 0 or any value below it selects today.
                if (_selectedDateTimeIndex > 0)
                {
                    SelectedDateTime = GetTimes[_selectedDateTimeIndex - 1];
                }
                else
                {
                    SelectedDateTime = DateTime.Today;
                }

                _btnDateTimePicker.ContextMenu.IsOpen = false;
                InvokePropertyChanged();
            }
        }

        public void Update()
        {
            // Dispatcher.Invoke runs the notifications synchronously on the UI thread, so
            // background callers block until the bound properties are refreshed.
            Application.Current.Dispatcher.Invoke((ThreadStart)delegate
            {
                InvokePropertyChanged(nameof(SelectedDateTime));
                InvokePropertyChanged(nameof(GetTimes));
                InvokePropertyChanged(nameof(GetTimesToString));
                InvokePropertyChanged(nameof(SelectedDateShortText));
                InvokePropertyChanged(nameof(SelectedDateTimeIndex));
            });
        }
    }
}
