/*
 * Wraps one IAutostartEntry as a bindable list row. SetValues copies the entry's name, arguments,
 * status, icon, path and user into properties, and maps its location to a StartType; for
 * task-scheduler entries, the trigger type picks the StartType. Brushes, localized labels and the
 * recommendation are recomputed on every read from Status, StartType, the hover flags or the
 * entry. Setters that change a source raise notifications for the properties derived from it, so
 * bindings re-read them. HideItem combines Filter, IsHiddenByDefault and
 * DataViewModel.FilterStatus to decide whether the row is hidden. The commands wired in the
 * constructor open modal dialogs through AbMessageBox and, on OK, change, delete or re-create the
 * entry. They record clones of the entry with BackupController before and after each change.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using MinoDor;
using PritaNix.Controls.Dialogs.AbMessageBox;
using LordaNia.Model;
using StartupLogic;
using StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem;
using StartupStar.Model;
using StartupStar.Resources.Images;
using StartupStar.View.Controls.General;
using StartupStar.View.Views.MenuItemViews.Dialogs;
using StartupStar.Helper;
using StartupStarLogic;
using StartupStar.Controller;
using StartupStar.Model.Enum;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using StartupStar.ViewModel.Commands;
using Brush = System.Windows.Media.Brush;

namespace StartupStar.ViewModel.ViewModels
{
    public class StartItemViewModel : BaseViewModel
    {
        /// <summary>
        /// Looks up the recommendation on every read, keyed by the entry name and by the
        /// executable's file name plus its arguments. Quotes are stripped first so FileInfo accepts
        /// a quoted path. Example: the path "C:\App\a.exe" with arguments "-min" gives the key
        /// "a.exe -min". Any exception, such as a null or invalid path, yields an empty string.
        /// </summary>
        public string CalvirexEmpfehlung
        {
            get
            {
                try
                {
                    FileInfo file = new FileInfo(AutostartEntry.Path.Replace("\"", ""));
                    return RecomendationController.GetRecommendation(AutostartEntry.Name, file.Name + " " + AutostartEntry.Arguments);
                }
                catch
                {
                    return String.Empty;
                }
            }
            // The assigned value is discarded; assigning only raises notifications, so bindings
            // re-read this property and HasRecommendation. The other computed properties below use
            // the same notify-only setter pattern.
            set
            {
                InvokePropertyChanged();
                InvokePropertyChanged(nameof(HasRecommendation));
            }
        }

        /// <summary>
        /// Green while the pointer is over the activate button or the entry is already Active; dark
        /// blue otherwise. TryFindResource returns null for a missing key, so the cast then gives
        /// null rather than throwing.
        /// </summary>
        public Brush ActiveBrush
        {
            get
            {
                if (!MouseIsOverActivate && Status != Status.Active)
                    return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.DarkBlue");

                return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Green");
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Assigned only in SetValues, which the constructor calls first; the computed properties
        /// that read it rely on that.
        /// </summary>
        public IAutostartEntry AutostartEntry { get; private set; }

        /// <summary>
        /// Localized label for StartType, with a separate key for each task trigger kind.
        /// Undefined, or any unlisted value, gives an empty string, which Contains treats as no
        /// match for a non-empty filter.
        /// </summary>
        public string Autostart
        {
            get
            {
                if (StartType == StartType.AutoStart)
                {
                    return LanguageHelper.GetString("StartEntry.Folder");
                }

                if (StartType == StartType.Registry)
                {
                    return LanguageHelper.GetString("StartEntry.Registry");
                }

                if (StartType == StartType.TaskBoot)
                {
                    return LanguageHelper.GetString("StartEntries.StartOnBoot");
                }

                if (StartType == StartType.TaskLogon)
                {
                    return LanguageHelper.GetString("StartEntries.StartOnLogon");
                }

                if (StartType == StartType.TaskDaily)
                {
                    return LanguageHelper.GetString("StartEntries.StartOnDaily");
                }

                if (StartType == StartType.TaskWeekly)
                {
                    return LanguageHelper.GetString("StartEntries.StartOnWeekly");
                }

                if (StartType == StartType.TaskMonthly)
                {
                    return LanguageHelper.GetString("StartEntries.StartOnMonthly");
                }

                return "";
            }
            set
            {
                InvokePropertyChanged();
            }
        }
        private string _addedOn;
        public string AddedOn
        {
            get
            {
                return _addedOn;
            }
            set
            {
                this.SetProperty(ref _addedOn, value);
            }
        }


        /// <summary>
        /// Text form of the entry's start user, filled by SetValues and searched by HideItem.
        /// </summary>
        private string _benutzer;
        public string Benutzer
        {
            get
            {
                return _benutzer;
            }
            set
            {
                this.SetProperty(ref _benutzer, value);
            }
        }

        /// <summary>
        /// Gray while hovered or when the entry is Blocked; dark blue otherwise.
        /// </summary>
        public Brush BlockedBrush
        {
            get
            {
                if (!MouseIsOverBlock && Status != Status.Block)
                    return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.DarkBlue");

                return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Gray");
            }
            set
            {
                InvokePropertyChanged();
            }
        }


        /// <summary>
        /// Red while hovered or when the entry is Deactive; dark blue otherwise.
        /// </summary>
        public Brush DeactivatedBrush
        {
            get
            {
                if (!MouseIsOverDeactivate && Status != Status.Deactive)
                    return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.DarkBlue");

                return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Red");
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        private Visibility _deleteMouseOverShow = Visibility.Hidden;
        public Visibility DeleteMouseOverShow
        {
            get
            {
                return _deleteMouseOverShow;
            }
            set
            {
                this.SetProperty(ref _deleteMouseOverShow, value);
            }
        }

        /// <summary>
        /// When delaying isn't allowed for this start type, the button stays gray regardless of
        /// hover or status. Otherwise it is orange while hovered or when the entry is Delayed.
        /// </summary>
        public Brush DelayedBrush
        {
            get
            {
                if (IsDelayedButtonEnabled)
                {
                    if (!MouseisOverDelayed && Status != Status.Delayed)
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.DarkBlue");

                    return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Orange");
                }
                else
                {
                    return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Gray");
                }
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Set from outside this class; OpenCloseBearbeitenOrt and OpenCloseBearbeitenStartArt
        /// toggle StartArtExpander and StartConfigExpander.
        /// </summary>
        public MyExpander DetailsBearbeitenExpander { get; set; }

        public MyExpander DetailsExpander { get; set; }
        /// <summary>
        /// Recomputes the recommendation lookup on each read and reports whether its text is null
        /// or empty.
        /// </summary>
        public bool HasRecommendation
        {
            get
            {
                return string.IsNullOrEmpty(CalvirexEmpfehlung);
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Each read returns a new Save instance rather than a cached one; ImageSaveHover does the
        /// same with SaveHover.
        /// </summary>
        public Save ImageSave
        {
            get
            {
                return new Save();
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        public SaveHover ImageSaveHover
        {
            get
            {
                return new SaveHover();
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Returns true for TaskBoot, TaskLogon and any StartType not listed here. When it is
        /// false, UpdateStatus ignores a Delayed request and DelayedBrush stays gray.
        /// </summary>
        public bool IsDelayedButtonEnabled
        {
            get
            {
                if (_startTyp == StartType.AutoStart || _startTyp == StartType.Registry || _startTyp == StartType.Undefined || _startTyp == StartType.TaskDaily || _startTyp == StartType.TaskWeekly || _startTyp == StartType.TaskMonthly)
                {
                    return false;
                }
                return true;
            }
        }

        private string _filter = string.Empty;
        /// <summary>
        /// Setting the filter text always re-notifies HideItem, so each row re-evaluates whether it
        /// is hidden.
        /// </summary>
        public string Filter
        {
            get { return _filter; }
            set
            {
                SetProperty(ref _filter, value);
                InvokePropertyChanged(nameof(HideItem));
            }
        }

        /// <summary>
        /// Text colour by status: gray for both Block and Delete, red for Deactive, green for
        /// Active, orange for Delayed, and dark blue for anything else, such as Undefined.
        /// </summary>
        public Brush ForeBackground
        {
            get
            {
                switch (_status)
                {
                    case Status.Block:
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Gray");
                    case Status.Deactive:
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Red");
                    case Status.Delete:
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Gray");
                    case Status.Active:
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Green");
                    case Status.Delayed:
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.Orange");
                    default:
                        return (SolidColorBrush)System.Windows.Application.Current.TryFindResource("StartupStar.DarkBlue");
                }
            }
            // Notifies this brush together with the four button brushes that depend on the same
            // Status.
            set
            {
                InvokePropertyChanged();
                InvokePropertyChanged(nameof(DelayedBrush));
                InvokePropertyChanged(nameof(ActiveBrush));
                InvokePropertyChanged(nameof(DeactivatedBrush));
                InvokePropertyChanged(nameof(BlockedBrush));
            }
        }

        /// <summary>
        /// The Icon setter raises this notification when the icon actually changes; a failed icon
        /// load in SetValues leaves Icon null, so this stays false.
        /// </summary>
        public bool HaveIcon
        {
            get { return Icon != null; }
            set
            {
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Hidden (true) unless at least one listed text contains the filter and the entry isn't
        /// hidden by default. Even then, it is hidden when a status filter is set (not Undefined)
        /// that differs from Status. Example: with an empty filter, an Active TaskLogon entry shows
        /// under FilterStatus Undefined but is hidden under Deactive. A Block entry is hidden in
        /// both cases.
        /// </summary>
        public bool HideItem
        {
            get
            {
                if (Contains(MName, Filter) || Contains(StatusToString, Filter)
                                            || Contains(Autostart, Filter) || Contains(Path, Filter)
                                            || Contains(CalvirexEmpfehlung, Filter)
                                            || Contains(AddedOn, Filter)
                                            || Contains(Benutzer, Filter)
                                            || Contains(Ort, Filter)
                                            || Contains(Kommentar, Filter))
                {
                    // Deleted, blocked and undefined-start-type entries stay hidden whatever the
                    // filter text.
                    if (!IsHiddenByDefault())
                    {
                        return (DataViewModel.FilterStatus != Status.Undefined && Status != DataViewModel.FilterStatus);
                    }
                }

                return true;
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        public ImageSource _icon;
        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                // HaveIcon is re-notified only when SetProperty reports a real change.
                if (SetProperty(ref _icon, value))
                {
                    InvokePropertyChanged("HaveIcon");
                }
            }
        }

        private bool _isSelected;
        /// <summary>
        /// Backed by a bool but exposed as Visibility: false reads as Hidden and true as Visible.
        /// Assigning anything other than Hidden, including Collapsed, stores true.
        /// </summary>
        public Visibility IsSelected
        {
            get
            {
                if (_isSelected == false)
                    return System.Windows.Visibility.Hidden;
                else
                    return System.Windows.Visibility.Visible;
            }
            set
            {
                SetProperty(ref _isSelected, value == Visibility.Hidden ? false : true);
            }
        }


        /// <summary>
        /// Comments are stored by Path in CommentController, not on the entry, so rows with the
        /// same Path show the same comment.
        /// </summary>
        public string Kommentar
        {
            get
            {
                return CommentController.GetCommentForPath(Path);
            }
            set
            {
                // Creates a comment record for this path on first use. The record is then fetched
                // again and its text overwritten, so new and existing records both end up holding
                // the value before Save persists them.
                var entryComment = CommentController.GetEntryCommentForPath(Path);
                if (entryComment == null)
                {
                    CommentController.AddEntryComment(new EntryComment(Path, value));
                }

                CommentController.GetEntryCommentForPath(Path).Comment = value;

                CommentController.Save();

                // Any comment edit makes the save button visible.
                ShowSaveButton = System.Windows.Visibility.Visible;
                InvokePropertyChanged();
            }
        }

        /// <summary>
        /// Starts as OrangeRed; ChangeBrush replaces it with a new blue brush.
        /// </summary>
        private Brush _brush = new SolidColorBrush(Colors.OrangeRed);
        public Brush MBrush
        {
            get
            {
                return _brush;
            }
            set
            {
                SetProperty(ref _brush, value);
            }
        }

        /// <summary>
        /// Read straight from the entry; the setter only notifies.
        /// </summary>
        public Location MLocation
        {
            get
            {
                return AutostartEntry.Location;
            }
            set
            {
                InvokePropertyChanged();
            }
        }

        public ICommand MCommand { get; } = new ChangeVisibilityOfMyExpanderCommand();

        private string _name;
        public string MName
        {
            get
            {
                return _name;
            }
            set
            {
                this.SetProperty(ref _name, value);
            }
        }
        /// <summary>
        /// Each hover flag re-notifies only its own button brush, and only when the value actually
        /// changes, so bindings repaint on enter and leave.
        /// </summary>
        private bool _mouseIsOverActivate;
        public bool MouseIsOverActivate
        {
            get
            {
                return _mouseIsOverActivate;
            }
            set
            {
                if (SetProperty(ref _mouseIsOverActivate, value))
                {
                    InvokePropertyChanged(nameof(ActiveBrush));
                }
            }
        }
        private bool _mouseIsOverDeactivate;
        public bool MouseIsOverDeactivate
        {
            get
            {
                return _mouseIsOverDeactivate;
            }
            set
            {
                if (SetProperty(ref _mouseIsOverDeactivate, value))
                {
                    InvokePropertyChanged(nameof(DeactivatedBrush));
                }
            }
        }
        private bool _mouseIsOverDelayed;
        public bool MouseisOverDelayed
        {
            get
            {
                return _mouseIsOverDelayed;
            }
            set
            {
                if (SetProperty(ref _mouseIsOverDelayed, value))
                {
                    InvokePropertyChanged(nameof(DelayedBrush));
                }
            }
        }
        private bool _mouseIsOverBlock;
        public bool MouseIsOverBlock
        {
            get
            {
                return _mouseIsOverBlock;
            }
            set
            {
                if (SetProperty(ref _mouseIsOverBlock, value))
                {
                    InvokePropertyChanged(nameof(BlockedBrush));
                }
            }
        }

        /// <summary>
        /// Localized text of the entry's Location. Unlike Autostart, all task-scheduler entries
        /// share one label instead of trigger-specific ones, and any other location gives an empty
        /// string.
        /// </summary>
        public string Ort
        {
            get
            {
                if (AutostartEntry.Location == StartupLogic.Location.Autostart)
                {
                    return LanguageHelper.GetString("StartEntry.Folder");
                }

                if (AutostartEntry.Location == StartupLogic.Location.Registry)
                {
                    return LanguageHelper.GetString("StartEntry.Registry");
                }

                if (AutostartEntry.Location == StartupLogic.Location.TaskScheduler)
                {
                    return LanguageHelper.GetString("StartEntry.Taskscheduler");
                }

                return "";
            }
            set
            {
                InvokePropertyChanged();
            }
        }
        private string _path;
        /// <summary>
        /// Key for comment lookups and for IsEqual. SetValues stores an empty string in place of a
        /// null path.
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                this.SetProperty(ref _path, value);
            }
        }

        public ICommand ChangeBrushCommand { get; }

        public ICommand ChangeNoticeCommand { get; }

        public ICommand ChangeSelectionCommand { get; }

        public ICommand DeleteEntryCommand { get; }

        /// <summary>
        /// Starts as default(Visibility), which is Visible; the Kommentar setter sets it to Visible
        /// again.
        /// </summary>
        private Visibility _showSaveButton;
        public Visibility ShowSaveButton
        {
            get
            {
                return _showSaveButton;
            }
            set
            {
                SetProperty(ref _showSaveButton, value);
            }
        }

        public ICommand ShowCloseBearbeitenCommand { get; }

        public ICommand ShowCloseBearbeitenOrtCommand { get; }

        public ICommand ShowCloseBearbeitenStartArtCommand { get; }

        public MyExpander StartArtExpander { get; set; }
        public MyExpander StartConfigExpander { get; set; }

        public ICommand SpeichernCommand { get; }

        private string _startCommand;
        public string StartCommand
        {
            get
            {
                return _startCommand;
            }
            set
            {
                this.SetProperty(ref _startCommand, value);
            }
        }
        private StartType _startTyp;

        /// <summary>
        /// The Autostart label depends on this value, so the setter re-notifies it.
        /// </summary>
        public StartType StartType
        {
            get
            {
                return _startTyp;
            }
            set
            {
                this.SetProperty(ref _startTyp, value);
                InvokePropertyChanged(nameof(Autostart));
            }
        }
        /// <summary>
        /// Localized status label; Undefined, or any other unlisted status, gives an empty string.
        /// </summary>
        public string StatusToString
        {
            get
            {
                switch (_status)
                {
                    case Status.Block:
                        return LanguageHelper.GetString("BlockedB");
                    case Status.Deactive:
                        return LanguageHelper.GetString("DeactivatedB");
                    case Status.Delete:
                        return LanguageHelper.GetString("DeletedB");
                    case Status.Active:
                        return LanguageHelper.GetString("ActivatedB");
                    case Status.Delayed:
                        return LanguageHelper.GetString("DelayedB");
                    default:
                        return "";
                }
            }
            set
            {
                InvokePropertyChanged();
            }
        }
        private Status _status;
        /// <summary>
        /// Raises notifications for every property derived from Status, so the row recolours,
        /// relabels and re-filters. These notifications fire even when the value didn't change.
        /// </summary>
        public Status Status
        {
            get
            {
                return _status;
            }
            set
            {
                this.SetProperty(ref _status, value);

                InvokePropertyChanged(nameof(ForeBackground));
                InvokePropertyChanged(nameof(DelayedBrush));
                InvokePropertyChanged(nameof(ActiveBrush));
                InvokePropertyChanged(nameof(DeactivatedBrush));
                InvokePropertyChanged(nameof(BlockedBrush));
                InvokePropertyChanged(nameof(StatusToString));
                InvokePropertyChanged(nameof(HideItem));
            }
        }

        /// <summary>
        /// Receives the requested Status as a typed command parameter and forwards it to
        /// UpdateStatus.
        /// </summary>
        public ICommand UpdateStatusItem { get; }

        private Visibility _showSelection = Visibility.Hidden;
        public Visibility ShowSelection
        {
            get
            {
                return _showSelection;
            }
            set
            {
                SetProperty(ref _showSelection, value);
            }
        }

        public System.Windows.Controls.RichTextBox RTBKommentar { get; set; }

        private bool _useHigherRights;
        /// <summary>
        /// Filled by SetValues from the task-scheduler entry's AsAdmin flag.
        /// </summary>
        public bool UseHigherRights
        {
            get
            {
                return _useHigherRights;
            }
            set
            {
                this.SetProperty(ref _useHigherRights, value);
            }
        }

        /// <summary>
        /// Assigned by the view; UpdateStatus closes its context menu after handling a request that
        /// gets past the early returns.
        /// </summary>
        public Button CbButton;

        #region ConstructorDestructor

        /// <summary>
        /// SetValues runs first, so the properties are filled before the commands exist. The
        /// LanguageChanged subscription re-notifies the localized texts.
        /// </summary>
        public StartItemViewModel(IAutostartEntry entry)
        {
            SetValues(entry);

            ChangeBrushCommand = new RelayCommand(ChangeBrush);
            ChangeNoticeCommand = new RelayCommand(ChangeNotice);
            ChangeSelectionCommand = new RelayCommand(ChangeVisibility);
            DeleteEntryCommand = new RelayCommand(DeleteEntry);
            ShowCloseBearbeitenOrtCommand = new RelayCommand(OpenCloseBearbeitenOrt);
            ShowCloseBearbeitenStartArtCommand = new RelayCommand(OpenCloseBearbeitenStartArt);
            ShowCloseBearbeitenCommand = new RelayCommand(OpenCloseBearbeiten);
            SpeichernCommand = new RelayCommand(Save);
            UpdateStatusItem = new RelayCommandGeneric<StartupLogic.Status>(UpdateStatus);

            AbstractApplication.Language.LanguageChanged += OnLanguageChanged;
        }

        #endregion ConstructorDestructor

        #region Public Methods

        /// <summary>
        /// Two rows are equal when their Path strings match exactly, case-sensitively; a null
        /// argument gives false. Path is never null after SetValues.
        /// </summary>
        public bool IsEqual(StartItemViewModel entry)
        {
            if (entry == null)
                return false;
            return entry.Path.Equals(this.Path);
        }

        /// <summary>
        /// Undefined start types and the Delete and Block statuses are hidden regardless of the
        /// filter.
        /// </summary>
        public bool IsHiddenByDefault()
        {
            if (StartType == StartType.Undefined || Status == Status.Delete || Status == Status.Block)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps Location to StartType. For task-scheduler entries the trigger tests run one after
        /// another, so a later match overrides an earlier one. A trigger of any other type leaves
        /// StartType as it was.
        /// </summary>
        public void SetValues(IAutostartEntry entry)
        {
            if (entry.Location == Location.Autostart)
            {
                StartType = StartType.AutoStart;
            }
            else if (entry.Location == Location.Registry)
            {
                StartType = StartType.Registry;
            }
            else if (entry.Location == Location.TaskScheduler)
            {
                TaskSchedulerEntry taskEntry = entry as TaskSchedulerEntry;

                if (taskEntry.GeTaskTrigger() is BootTaskTrigger)
                {
                    StartType = StartType.TaskBoot;
                }

                if (taskEntry.GeTaskTrigger() is LogonTaskTrigger)
                {
                    StartType = StartType.TaskLogon;
                }

                if (taskEntry.GeTaskTrigger() is WeeklyTaskTrigger)
                {
                    StartType = StartType.TaskWeekly;
                }

                if (taskEntry.GeTaskTrigger() is DailyTaskTrigger)
                {
                    StartType = StartType.TaskDaily;
                }

                if (taskEntry.GeTaskTrigger() is MonthlyTaskTrigger || taskEntry.GeTaskTrigger() is MonthlyDowTaskTrigger)
                {
                    StartType = StartType.TaskMonthly;
                }
            }

            // Assigned before Status, so properties re-notified by the Status setter, which read
            // AutostartEntry, see this entry.
            AutostartEntry = entry;
            MName = entry.Name;
            StartCommand = entry.Arguments;
            Status = entry.Status;

            // An icon load failure is logged as a warning, and Icon keeps its previous value.
            try
            {
                Icon = IconHelper.GetIconImage(entry.Path);
            }
            catch (Exception ex)
            {
                AbstractApplication.Log.Warn("Error while getting icon for entry " + entry.Name, ex);
            }

            AddedOn = "01.01.2018 um 15:15 Uhr";
            // Null or empty paths become an empty string, so IsEqual and the comment lookups
            // always get a non-null key.
            Path = string.IsNullOrEmpty(entry.Path) ? "" : entry.Path;

            Benutzer = string.IsNullOrEmpty(entry.StartUser.ToString()) ? "" : entry.StartUser.ToString();

            // True only for a TaskScheduler entry whose AsAdmin flag is set; any other AutorunType
            // gives false.
            UseHigherRights = entry != null && entry.AutorunType == AutorunType.TaskScheduler && (entry as TaskSchedulerEntry).AsAdmin;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A method to get if 's2' is contained in 's1'
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        private static bool Contains(string s1, string s2)
        {
            // An empty filter matches everything; an empty text matches no non-empty filter;
            // otherwise this is a lower-case substring test. Example: Contains("Steam Client",
            // "STEAM") is true, and Contains(null, "x") is false.
            if (string.IsNullOrEmpty(s2) || string.IsNullOrEmpty(s2.ToLower()))
                return true;
            if (string.IsNullOrEmpty(s1) || string.IsNullOrEmpty(s1.ToLower()))
                return false;

            return s1.ToLower().Contains(s2.ToLower());
        }

        /// <summary>
        /// LaunguageChanged event
        /// </summary>
        /// <param name="newLanguage"></param>
        internal void OnLanguageChanged(LanguageMeta newLanguage)
        {
            // Re-notifies every property built from LanguageHelper texts, plus the recommendation.
            // The parameter is unused because each getter reads the current language itself.
            InvokePropertyChanged(nameof(CalvirexEmpfehlung));
            InvokePropertyChanged(nameof(StatusToString));
            InvokePropertyChanged(nameof(Autostart));
            InvokePropertyChanged(nameof(Ort));
        }
        /// <summary>
        /// Edits a copy of the comment in a modal dialog; only an OK result writes it back through
        /// Kommentar, whose setter saves it. DarkVisibility is Visible during the dialog and
        /// Collapsed afterwards.
        /// </summary>
        private void ChangeNotice(object obj)
        {
            NoticeChangeView window = new NoticeChangeView();
            TextInputViewModel oldComment = new TextInputViewModel();
            oldComment.Text = Kommentar;
            window.DataContext = oldComment;
            MainViewModel.This.DarkVisibility = Visibility.Visible;
            MessageBoxResult dialog = AbMessageBox.ShowDialog(window, null, MessageBoxButton.OK, null, null, null, null, true, null);
            MainViewModel.This.DarkVisibility = Visibility.Collapsed;


            if (dialog == MessageBoxResult.OK)
            {
                Kommentar = oldComment.Text;
            }
        }
        /// <summary>
        /// Toggles the selection flag through IsSelected, so the change notification is raised.
        /// </summary>
        private void ChangeVisibility(object obj)
        {
            if (_isSelected == true)
            {
                IsSelected = System.Windows.Visibility.Hidden;
            }
            else
            {
                IsSelected = System.Windows.Visibility.Visible;
            }
        }

        private void ChangeBrush(object obj)
        {
            MBrush = new SolidColorBrush(Colors.Blue);
        }

        /// <summary>
        /// After an OK confirmation, the entry is deleted and Status set to Delete, which hides the
        /// row through IsHiddenByDefault. A clone is then recorded as CREATE with no timestamp.
        /// </summary>
        private void DeleteEntry(object obj)
        {
            RealyDelete window = new RealyDelete();
            window.DataContext = new DeleteEntryViewModel();
            MainViewModel.This.DarkVisibility = Visibility.Visible;
            var resultOfDelete = AbMessageBox.ShowDialog(window, null, MessageBoxButton.OK, null, null, null, null, false, null);
            MainViewModel.This.DarkVisibility = Visibility.Collapsed;

            if (resultOfDelete == MessageBoxResult.OK)
            {
                AutostartEntry.Delete();
                Status = Status.Delete;
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(AutostartEntry.Clone(), null, BackupAutostartEntry.ToDoEnum.CREATE));
            }
        }

        /// <summary>
        /// The method that opens the "Edit"-dialog
        /// </summary>
        /// <param name="s"></param>
        private void OpenCloseBearbeiten(object s)
        {
            // Editing works by replacement. On OK, the original entry is deleted and a clone
            // recorded as CREATE. The edited entry is then recorded as DELETE, added to
            // FirewallController.IgnoreForSelfAdding, and written with Update. This method does
            // not update this view model's own AutostartEntry or display values.
            ItemEditDialog bearbeiten = new ItemEditDialog();
            ItemEditViewModel viewmodel = new ItemEditViewModel();
            viewmodel.NewItem = false;
            viewmodel.ItemViewModel = new ItemViewModel(AutostartEntry);
            bearbeiten.DataContext = viewmodel;
            MainViewModel.This.DarkVisibility = Visibility.Visible;
            var resultOfEditItem = AbMessageBox.ShowDialog(bearbeiten, null, MessageBoxButton.OK, null, null, null, null, true, null);
            MainViewModel.This.DarkVisibility = Visibility.Collapsed;


            if (resultOfEditItem == MessageBoxResult.OK)
            {
                AutostartEntry.Delete();
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(AutostartEntry.Clone(), DateTime.Now, BackupAutostartEntry.ToDoEnum.CREATE));
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(viewmodel.ItemViewModel.GetEntry(), DateTime.Now, BackupAutostartEntry.ToDoEnum.DELETE));
                FirewallController.IgnoreForSelfAdding.Add(viewmodel.ItemViewModel.GetEntry());
                viewmodel.ItemViewModel.Update();
            }
        }

        /// <summary>
        /// The method that opens or closes the start type expander
        /// </summary>
        /// <param name="s"></param>
        private void OpenCloseBearbeitenOrt(object s)
        {
            ChangeVisibilityOfMyExpanderCommand.Execute(StartArtExpander);
        }

        /// <summary>
        /// The method that opens or closes the start configuration expander
        /// </summary>
        /// <param name="s"></param>
        private void OpenCloseBearbeitenStartArt(object s)
        {
            ChangeVisibilityOfMyExpanderCommand.Execute(StartConfigExpander);
        }

        /// <summary>
        /// Method opens the "Edit"-dialog and saves the comments
        /// </summary>
        /// <param name="obj"></param>
        private void Save(object obj)
        {
            // Writes DataViewModel.EntryComments to the comments file after the edit dialog
            // closes, whatever the dialog's result.
            OpenCloseBearbeiten(obj);
            JSONHelper.WriteToJsonFile(StringConstants.EntryCommentsFileName, DataViewModel.EntryComments, false);
        }

        /// <summary>
        /// Changes the status of the entry
        /// </summary>
        /// <param name="status"></param>
        private void UpdateStatus(Status status)
        {
            // A Delayed request for a start type that can't be delayed returns at once, without
            // closing the context menu.
            if (status == Status.Delayed && !IsDelayedButtonEnabled)
            {
                return;
            }

            // Stays true unless the delay dialog is cancelled or gives a delay of zero or less.
            bool statusChanged = true;

            // Compares against the entry's own Status, so requesting the status it already has
            // does nothing.
            if (AutostartEntry.Status == status)
            {
                return;
            }

            // Backs up the entry before and after ChangeStatus, as CREATE and then DELETE.
            // Activating also adds a clone to FirewallController.IgnoreForSelfAdding.
            if (status == Status.Deactive || status == Status.Active)
            {
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(AutostartEntry.Clone(), null, BackupAutostartEntry.ToDoEnum.CREATE));
                AutostartEntry.ChangeStatus(status);
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(AutostartEntry.Clone(), null, BackupAutostartEntry.ToDoEnum.DELETE));

                if (status == Status.Active)
                {
                    FirewallController.IgnoreForSelfAdding.Add(AutostartEntry.Clone());
                }
            }

            // Blocking records a CREATE backup and hands the entry to FirewallController;
            // ChangeStatus is not called on this path.
            if (status == Status.Block)
            {
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(AutostartEntry.Clone(), null, BackupAutostartEntry.ToDoEnum.CREATE));
                FirewallController.BlockTheEntry(AutostartEntry);
            }

            // The delay must be positive. The entry's status is changed, then a new ItemViewModel
            // with the delay is built from it. The original is deleted, and the new entry is
            // backed up as DELETE and written with Update. Example: a delay of 30 rewrites the
            // entry; 0 or Cancel leaves Status unchanged.
            if (status == Status.Delayed)
            {
                DelaySetView window = new DelaySetView();
                DelaySetViewModel dataContext = new DelaySetViewModel();
                window.DataContext = dataContext;
                MainViewModel.This.DarkVisibility = Visibility.Visible;
                // This overload passes the main window's Owner as the dialog owner, unlike the
                // other dialogs in this class.
                var resultOfDelay = AbMessageBox.ShowDialog(System.Windows.Application.Current.MainWindow.Owner, window, null, MessageBoxButton.OK, null, null, null, null, true, null);
                MainViewModel.This.DarkVisibility = Visibility.Collapsed;

                if (resultOfDelay == MessageBoxResult.OK)
                {
                    int delay = dataContext.Delay;
                    if (delay > 0)
                    {
                        BackupController.AddEntryToBackUp(new BackupAutostartEntry(AutostartEntry.Clone(), DateTime.Now, BackupAutostartEntry.ToDoEnum.CREATE));
                        AutostartEntry.ChangeStatus(status);
                        ItemViewModel newItemViewModel = new ItemViewModel(AutostartEntry);
                        newItemViewModel.Delay = delay;
                        AutostartEntry.Delete();

                        BackupController.AddEntryToBackUp(new BackupAutostartEntry(newItemViewModel.GetEntry(), DateTime.Now, BackupAutostartEntry.ToDoEnum.DELETE));
                        FirewallController.IgnoreForSelfAdding.Add(newItemViewModel.GetEntry());
                        newItemViewModel.Update();
                    }
                    else
                    {
                        statusChanged = false;
                    }
                }
                else
                {
                    statusChanged = false;
                }
            }


            // Closes the row's context menu whether or not the status changed.
            if (CbButton?.ContextMenu != null)
                CbButton.ContextMenu.IsOpen = false;

            // For any other requested value, such as Delete, only this row's displayed Status
            // changes, not the entry.
            if (statusChanged)
                Status = status;
        }
        #endregion Private Methods
    }
}
