/*
 * Keeps lasting firewall statistics: active seconds, three counters and the first-start day, each
 * written to a JSON file when set. Init returns a saved instance if one loads, otherwise this one,
 * and starts that instance's background thread. The thread adds 60 seconds to ActiveSince each
 * minute while the firewall view model reports active. ActiveS1 to ActiveS4 split the seconds into
 * a two-part display, either days and hours or hours and minutes, and the unit labels refresh on a
 * language change. Callers should keep the instance that Init returns.
 */
using System.Threading;
using AbCommons.ViewModels;
using MinoDor;
using LordaNia.Model;
using StartupStar.Helper;
using StartupStar.Model;

namespace StartupStar.ViewModel.ViewModels
{
    public class FirewallInfoViewModel : BaseViewModel
    {
        public FirewallInfoViewModel()
        {
            // The background flag lets the endless counting loop end with the process. Init starts
            // this thread, and a second Start on the same thread would throw, so Init runs once
            // per instance.
            _thread = new Thread(CountActiveTime) {IsBackground = true};
            AbstractApplication.Language.LanguageChanged += LanguageChanged;
        }

        public FirewallInfoViewModel Init()
        {
            // A null result, meaning nothing was loaded, keeps this instance in use.
            var jsonFile = JSONHelper.ReadFromJsonFile<FirewallInfoViewModel>(StringConstants.FirewallInfoFileName);
            if (jsonFile != null)
            {
                jsonFile._thread.Start();
                // This instance is replaced by the loaded one and stops listening.
                AbstractApplication.Language.LanguageChanged -= LanguageChanged;
            }
            else
            {
                _thread.Start();
            }

            // The day of the first start is kept in the file from then on.
            var info = jsonFile ?? this;
            // Zero means no first start has been recorded yet; setting it also saves the file.
            if (info.FirstStartTime == 0)
                info.FirstStartTime = _firstStart.Ticks;
            return info;
        }

        private readonly Thread _thread;

        #region PublicProperties

        /// <summary>
        /// Counted in seconds. Every set saves, and assigning empty strings to ActiveS1 to ActiveS4
        /// only raises their change notifications, so the display re-reads the split values.
        /// </summary>
        public long ActiveSince
        {
            get => _activeSince;
            set
            {
                _activeSince = value;
                InvokePropertyChanged(nameof(ActiveSince));
                Save();
                ActiveS1 = "";
                ActiveS2 = "";
                ActiveS3 = "";
                ActiveS4 = "";
            }
        }

        public long Auslöser
        {
            get => _auslöser;
            set
            {
                if (SetProperty(ref _auslöser, value)) { Save(); }
            }
        }

        public long AuslöserReagiert
        {
            get => _auslöserReagiert;
            set
            {
                if (SetProperty(ref _auslöserReagiert, value)) { Save(); }
            }
        }

        public long AuslöserReagiertHidden
        {
            get => _auslöserReagiertHidden;
            set
            {
                if (SetProperty(ref _auslöserReagiertHidden, value)) { Save(); }
            }
        }

        public long FirstStartTime
        {
            get => _firstStartTime;
            set
            {
                if (SetProperty(ref _firstStartTime, value)) { Save(); }
            }
        }

        /// <summary>
        /// Reading gives today's date, and any assignment only raises a change notification.
        /// </summary>
        public string NowAsString
        {
            get => System.DateTime.Today.ToShortDateString();
            set => InvokePropertyChanged((nameof(NowAsString)));
        }

        /// <summary>
        /// While nothing is recorded, today's date from construction is shown.
        /// </summary>
        public string FirstStart => (FirstStartTime != 0 ? new System.DateTime(FirstStartTime) : _firstStart).ToShortDateString();

        /// <summary>
        /// Example: 93,780 s gives Tage 1 (86,400 s) and Stunden 2 (7,380 / 3,600), so Minuten is
        /// (93,780 − 86,400 − 7,200) / 60 = 3.
        /// </summary>
        public long Minuten()
        {
            return (ActiveSince - Tage() * 60 * 60 * 24 - Stunden() * 60 * 60) / 60;
        }

        public long Stunden()
        {
            return (ActiveSince - Tage() * 60 * 60 * 24) / 60 / 60;
        }

        public long Tage()
        {
            return _activeSince / (60 * 60 * 24);
        }

        public string ActiveS1
        {
            // Example: 5,400 s is under a day, so this shows Stunden "1", and ActiveS3 shows
            // Minuten "30".
            get => (Over24H() ? Tage() : Stunden()).ToString();
            set => InvokePropertyChanged(nameof(ActiveS1));
        }

        public string ActiveS2
        {
            get => Over24H() ? LanguageHelper.GetString("Days") : LanguageHelper.GetString("Hours");
            set => InvokePropertyChanged(nameof(ActiveS2));
        }

        public string ActiveS3
        {
            get => (Over24H() ? Stunden() : Minuten()).ToString();
            set => InvokePropertyChanged(nameof(ActiveS3));
        }

        public string ActiveS4
        {
            get => Over24H() ? LanguageHelper.GetString("Hours") : LanguageHelper.GetString("Minutes");
            set => InvokePropertyChanged(nameof(ActiveS4));
        }
        #endregion

        #region Private Properties


        private long _activeSince;
        private long _auslöser;
        private long _auslöserReagiert;
        private long _auslöserReagiertHidden;
        private long _firstStartTime;
        /// <summary>
        /// Captured at construction, so Init records the day the instance was created.
        /// </summary>
        private readonly System.DateTime _firstStart = System.DateTime.Today;

        #endregion

        #region Private Methods

        /// <summary>
        /// Only the unit labels depend on the language; the numbers do not change.
        /// </summary>
        private void LanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(ActiveS2));
            InvokePropertyChanged(nameof(ActiveS4));
        }

        private bool Over24H()
        {
            return Tage() > 0;
        }

        /// <summary>
        /// The first increment can come right after start, then one every 60 s. Each increment goes
        /// through the ActiveSince setter, so the file is saved every active minute.
        /// FirewallViewModel.This is read anew on each pass.
        /// </summary>
        private void CountActiveTime()
        {
            while (true)
            {
                if (FirewallViewModel.This.ActiveFirewall) { ActiveSince += 60; }
                Thread.Sleep(60000);
            }
        }

        /// <summary>
        /// Static, so the counting thread and UI-side setters of every instance serialize their
        /// file writes.
        /// </summary>
        private static readonly object _lock = new object();
        
        private void Save()
        {
            lock (_lock)
            {
                JSONHelper.WriteToJsonFile(StringConstants.FirewallInfoFileName, this, false);
            }
        }

        #endregion
    }
}
