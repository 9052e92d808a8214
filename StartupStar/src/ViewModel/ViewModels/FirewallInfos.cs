/*
 * Keeps firewall statistics in `FirewallInfo.json`: the first start date, the seconds the firewall
 * has been active, and three trigger counters. Every setter rewrites the whole file. `Init`
 * returns the saved instance if one exists, otherwise this one. It starts that instance's
 * background thread, which adds 60 seconds each minute while the firewall is active.
 * `AktiveS1`–`AktiveS4` turn the active seconds into two number/unit pairs for display.
 * `FirewallSettings` is a separate holder of four flags that default to true.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using StartupStar.Controller;
using StartupStar.Helper;
using StartupStar.Model;
using StartupStar.Model.Enum;
using StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall;
using System;
using System.Windows.Threading;

namespace StartupStar.ViewModel.ViewModels
{
    public class FirewallInfos : BaseViewModel
    {

        private static readonly string _infoFile = "FirewallInfo.json";
        /// <summary>
        /// Static, so writes from all instances to the shared file are serialized.
        /// </summary>
        private static object locker = new object();

        /// <summary>
        /// `_firstStartTime` holds `DateTime` ticks. `_aktiveSince` holds seconds: it grows by 60
        /// per minute, and `Tage` divides it by 86400.
        /// </summary>
        private long _firstStartTime, _aktiveSince;

        private long _auslöser, _auslöserReagiert, _auslöserReagiertHidden;

        System.Threading.Thread thread;

        /// <summary>
        /// The thread is created here but started only by `Init`.
        /// </summary>
        public FirewallInfos()
        {
            thread = new System.Threading.Thread(CountActiveTime);
            thread.IsBackground = true;
        }

        public long FirstStartTime
        {
            get { return _firstStartTime; }
            set
            {
                _firstStartTime = value;
                InvokePropertyChanged(nameof(FirstStartTime));
                Save();
            }
        }

        public long AktiveSince
        {
            get { return _aktiveSince; }
            set 
            { 
                _aktiveSince = value; 
                InvokePropertyChanged(nameof(AktiveSince));
                Save();

                // The setters ignore the assigned value and only raise PropertyChanged. Assigning
                // to them makes bindings re-read the recomputed getters.
                AktiveS1 = "";
                AktiveS2 = "";
                AktiveS3 = "";
                AktiveS4 = "";
            }
        }

        DateTime firstStart = DateTime.Today;

        public string FirstStart
        {
            // A stored value of 0 falls back to today's date.
            get { return (FirstStartTime != 0 ? new DateTime(FirstStartTime) : firstStart).ToShortDateString(); }
            set { InvokePropertyChanged(nameof(FirstStart)); }
        }

        public string NowAsString
        {
            get { return DateTime.Today.ToShortDateString(); }
            set { InvokePropertyChanged(nameof(NowAsString)); }
        }

        /// <summary>
        /// Minutes left after removing whole days and hours. For example, 5400 seconds gives 0
        /// days, 1 hour and (5400 − 3600)/60 = 30 minutes.
        /// </summary>
        public long Minuten()
        {
           return    (((AktiveSince - ( Tage() * 60L * 60L * 24L) - (Stunden() * 60L * 60L)) / 60L));
        }

        public long Stunden()
        {
            // Hours left after whole days. For example, 90000 seconds gives (90000 − 86400)/3600 =
            // 1.
            return (((AktiveSince - (Tage() * 60L * 60L * 24L)) / 60L / 60L));
        }

        public long Tage()
        {
            return (_aktiveSince / 24L / 60L / 60L);
        }

        public string AktiveS1
        {
            // From one day on, the pair shows days and hours; below one day it shows hours and
            // minutes. So 90000 shows "1 Days 1 Hours" and 5400 shows "1 Hours 30 Minutes".
            get { return (Over24H() ? Tage() : Stunden()).ToString(); }
            set { InvokePropertyChanged(nameof(AktiveS1)); }
        }

        public string AktiveS2
        {
            get { return (Over24H() ? Helper.LanguageHelper.GetString("Days") : Helper.LanguageHelper.GetString("Hours")); }
            set { InvokePropertyChanged(nameof(AktiveS2)); }
        }

        public string AktiveS3
        {
            get { return (Over24H() ? Stunden() : Minuten()).ToString(); }
            set { InvokePropertyChanged(nameof(AktiveS3)); }
        }

        public string AktiveS4
        {
            get { return (Over24H() ? Helper.LanguageHelper.GetString("Hours") : Helper.LanguageHelper.GetString("Minutes")); }
            set { InvokePropertyChanged(nameof(AktiveS4)); }
        }

        private bool Over24H()
        {
            // True from 86400 seconds on, because integer division yields at least 1 day.
            return Tage() > 0;
        }

        public long Auslöser
        {
            get { return _auslöser; }
            set 
            { 
                _auslöser = value; 
                InvokePropertyChanged(nameof(Auslöser));                
                Save();
            }
        }

        public long AuslöserReagiert
        {
            get { return _auslöserReagiert; }
            set
            {
                _auslöserReagiert = value;
                InvokePropertyChanged(nameof(AuslöserReagiert));                
                Save();
            }
        }

        public long AuslöserReagiertHidden
        {
            get { return _auslöserReagiertHidden; }
            set
            {
                _auslöserReagiertHidden = value;
                InvokePropertyChanged(nameof(AuslöserReagiertHidden));                
                Save();
            }
        }

        /// <summary>
        /// Loops forever on a background thread and counts only whole minutes. Each increment goes
        /// through the `AktiveSince` setter, so it saves the file and refreshes the four display
        /// strings.
        /// </summary>
        private void CountActiveTime()
        {
            while (true)
            {
                if (FirewallViewModel.This.ActiveFirewall)
                {
                    AktiveSince = AktiveSince + 60;
                }

                System.Threading.Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Callers must use the returned object. When a saved instance exists, that instance's
        /// thread is started, not this one's.
        /// </summary>
        public FirewallInfos Init()
        {
            FirewallInfos infos = JSONHelper.ReadFromJsonFile<FirewallInfos>(_infoFile);

            if (infos != null)
 
                infos.thread.Start();

            else
 
                thread.Start();

            // The day of the first start is kept in the file from then on.
            infos = infos ?? this;
            // `firstStart` is this instance's creation date. It is written only when the stored
            // value is 0, so the first date is kept afterwards.
            if (infos.FirstStartTime == 0)
                infos.FirstStartTime = firstStart.Ticks;
            return infos;
        }

        private void Save()
        {
            lock (locker)
            {
                JSONHelper.WriteToJsonFile(_infoFile, this, false);
            }
        }
    }

    /// <summary>
    /// Four plain flags, all defaulting to true.
    /// </summary>
    class FirewallSettings
    {
        public bool ActiveFirewall = true;
        public bool MinimizeToTrayIfIsActive = true;
        public bool ShowNotificationsOnBlockEntry = true;
        public bool ShowNotificationsForSuspiciousFolders = true;
    }

}
