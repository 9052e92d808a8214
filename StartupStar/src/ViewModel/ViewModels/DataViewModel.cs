/*
 * Builds the start-up list screen. A static collection of item view models is filled from
 * AutostartLogic.GetStartupEntries and merged by path and name, items that are no longer reported
 * are dropped, and the firewall's own entry is skipped. A pie chart of active, deactivated,
 * delayed and blocked counts, and legend percentages derived from it, are rebuilt lazily after
 * each reload or language change. The four status toggles and the text filter are pushed to every
 * item. The static This points to the last constructed instance, and the static methods here read
 * it.
 */
namespace StartupStar.ViewModel.ViewModels;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AbCommons.Collections;
using AbCommons.Commands;
using AbCommons.Helper;
using AbCommons.ViewModels;
using MinoDor;
using MinoDor.Helper;
using PritaNix.Controls.Dialogs.AbMessageBox;
using LordaNia;
using LordaNia.Model;
using AbLog.Commons.Interfaces;
using AbNotification;
using StartupLogic;
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using StartupStar.Controller;
using StartupStar.Helper;
using StartupStar.Model;
using StartupStar.Resources.Images;
using StartupStar.View.Views.MenuItemViews.Dialogs;
using StartupStar.ViewModel.ViewModels.HelperViewModels;
using StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem;

public class DataViewModel : BaseViewModel
{
    /// <summary>
    /// Read once from AbstractApplication when the type is first used, and shared by all instances.
    /// </summary>
    private static readonly NotificationManager _notificationManager = AbstractApplication.NotificationManager;

    /// <summary>
    /// Static backing field for StartItemViewModels; each constructor replaces it with a new empty
    /// collection, so earlier items are discarded.
    /// </summary>
    public static ThreadSafeObservableCollection<StartItemViewModel> _startItemViewModels;
    public static DataViewModel This;

    public static Status FilterStatus { get; set; } = Status.Undefined;
    /// <summary>
    /// Read once at type initialization; the result may be null, which InsertEntry handles by
    /// creating a new list.
    /// </summary>
    public static List<EntryComment> EntryComments = JSONHelper.ReadFromJsonFile<List<EntryComment>>(StringConstants.EntryCommentsFileName);

    public DataViewModel()
    {
        // Assigned before the collection is created and ReloadStartList runs, because
        // ReloadStartList reaches the instance through This.
        This = this;
        StartItemViewModels = new ThreadSafeObservableCollection<StartItemViewModel>();

        // Reload runs synchronously on the UI thread; only after it returns is the list-reloaded
        // notification added on the GUI thread.
        ReloadCommand = new RelayCommand(o =>
        {
            Reload();
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                ListReloadedNotification listReloadedNotification = new();
                _notificationManager.AddNotification(listReloadedNotification);
            });
        });
        NewItemCommand = new RelayCommand(NewItem);
        AbstractApplication.Language.LanguageChanged += OnLanguageChanged;

        // MFirewallViewModel is created by its property initializer, which runs before this
        // constructor body, so it already exists here.
        MFirewallViewModel.PropertyChanged += MFirewallViewModel_PropertyChanged;

        // Only installs a new Lazy; the chart is built when a binding first reads
        // SeriesCollection.
        UpdateSeries();
        ReloadStartList();
    }

    public ThreadSafeObservableCollection<StartItemViewModel> StartItemViewModels
    {
        get => _startItemViewModels;
        private set => SetProperty(ref _startItemViewModels, value);
    }

    /// <summary>
    /// Uses the same IsHiddenByDefault filter as BuildSeries, plus the count of firewall-blocked
    /// entries.
    /// </summary>
    public int TotalEntriesCount => _startItemViewModels.Count(i => !i.IsHiddenByDefault()) + FirewallController.GetBlockedEntries().Count;

    /// <summary>
    /// Gray marks the delayed filter as selected; any other FilterStatus gives light gray.
    /// </summary>
    public Brush DelayedBrush
    {
        get
        {
            if (FilterStatus == Status.Delayed) return (SolidColorBrush)Application.Current.TryFindResource("StartupStar.Gray");
            return (SolidColorBrush)Application.Current.TryFindResource("StartupStar.LightGray");
        }
    }

    /// <summary>
    /// The four Show properties act as a radio group. Setting one to true selects its status, and
    /// setting it to false leaves FilterStatus unchanged but still raises all four notifications so
    /// the view re-reads the current choice.
    /// </summary>
    public bool ActiveShow
    {
        get => FilterStatus == Status.Active;
        set
        {
            if (value) FilterStatus = Status.Active;
            InvokeFilterStatusChanged();
        }
    }

    public bool DeactivatedShow
    {
        get => FilterStatus == Status.Deactive;
        set
        {
            if (value) FilterStatus = Status.Deactive;
            InvokeFilterStatusChanged();
        }
    }

    public bool DelayedShow
    {
        get => FilterStatus == Status.Delayed;
        set
        {
            if (value) FilterStatus = Status.Delayed;
            InvokeFilterStatusChanged();
        }
    }

    public bool UndefinedShow
    {
        get => FilterStatus == Status.Undefined;
        set
        {
            if (value) FilterStatus = Status.Undefined;
            InvokeFilterStatusChanged();
        }
    }

    /// <summary>
    /// Replaced by UpdateSeries, so a new chart is built the first time it is read after each
    /// reset.
    /// </summary>
    private Lazy<SeriesCollection> _seriesCollection;

    public SeriesCollection SeriesCollection => _seriesCollection.Value;
    public IEnumerable<LegendEntry> LegendEntries
    {
        get
        {
            // When every series value is zero, total is 0 and each percentage is 0.
            // For example, 3 active, 1 inactive, 0 delayed and 0 blocked gives 0.75, 0.25, 0, 0.
            double total = SeriesCollection.Sum(s => s.Values.Cast<ObservableValue>().Sum(v => v.Value));

            // Every series added by BuildSeries is a PieSeries, so this cast holds, and the legend
            // keeps the series order.
            return SeriesCollection.Cast<PieSeries>().Select(s => new LegendEntry(s.Title, s.Fill, total == 0 ? 0 : s.Values.Cast<ObservableValue>().Sum(v => v.Value) / total));
        }
    }

    /// <summary>
    /// Visible only when every item has HideItem set; an empty list also gives Visible.
    /// </summary>
    public Visibility FilterNothingFound
    {
        get
        {
            foreach (StartItemViewModel item in StartItemViewModels)
            {
                if (item.HideItem == false) return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }
    }


    private string _filter;
    /// <summary>
    /// The text is copied to each item before FilterNothingFound is raised, so that property reads
    /// the items' updated HideItem values.
    /// </summary>
    public string Filter
    {
        get => _filter;
        set
        {
            _filter = value;
            InvokePropertyChanged(nameof(Filter));

            foreach (StartItemViewModel item in StartItemViewModels)
            {
                item.Filter = value;
            }

            InvokePropertyChanged(nameof(FilterNothingFound));
        }
    }
    /// <summary>
    /// Immutable row for the chart legend, built only by LegendEntries.
    /// </summary>
    public class LegendEntry
    {
        public string Title { get; }
        public Brush Color { get; }
        public double Percentage { get; } // Prozentualer Anteil (0-1)

        public LegendEntry(string title, Brush color, double percentage)
        {
            Title = title;
            Color = color;
            Percentage = percentage;
        }
    }

    /// <summary>
    /// Forwards to MFirewallViewModel; its own ActiveFirewall change also reaches
    /// MFirewallViewModel_PropertyChanged, which raises this notification again.
    /// </summary>
    public bool ActiveFirewall
    {
        get => MFirewallViewModel.ActiveFirewall;
        set
        {
            MFirewallViewModel.ActiveFirewall = value;
            InvokePropertyChanged(nameof(ActiveFirewall));
        }
    }

    public FirewallStatus FirewallStatus => MFirewallViewModel.FirewallStatus;

    public BackupBoxViewModel MBackupBoxViewModel { get; } = new BackupBoxViewModel();
    public FirewallViewModel MFirewallViewModel { get; } = new FirewallViewModel(AbstractApplication.Log);

    #region RelayCommands

    #region Commands

    public ICommand ReloadCommand { get; }

    public ICommand NewItemCommand { get; }

    #endregion Commands

    #endregion RelayCommands

    public object ImagePlus { get; } = new Plus();
    public object ImagePlusHover { get; } = new PlusHover();

    public object ImageRefresh { get; } = new Refresh();
    public object ImageRefreshHover { get; } = new RefreshHover();

    #region InvokeMethods

    /// <summary>
    /// Reassigning Filter to itself reruns its setter, which reapplies the text to every item and
    /// refreshes FilterNothingFound after the status change.
    /// </summary>
    private void InvokeFilterStatusChanged()
    {
        InvokePropertyChanged(nameof(ActiveShow));
        InvokePropertyChanged(nameof(DelayedShow));
        InvokePropertyChanged(nameof(DeactivatedShow));
        InvokePropertyChanged(nameof(UndefinedShow));
        Filter = _filter;
    }

    /// <summary>
    /// Discards the cached chart so the next read recounts the current items.
    /// </summary>
    public void InvokeStatistics() //To fix wrong statistic
    {
        UpdateSeries();
    }

    #endregion InvokeMethods

    #region Static Methods

    /// <summary>
    /// Dispatcher.Invoke blocks until ReloadStartList finishes; with no Application or dispatcher
    /// nothing runs, yet the method still returns true.
    /// </summary>
    public static bool Reload()
    {
        Application.Current?.Dispatcher?.Invoke((ThreadStart)delegate { ReloadStartList(); });
        return true;
    }

    /// <summary>
    /// Opens the item dialog modally on the UI thread and shows the main window's dark overlay only
    /// while it is open. On OK, it records a backup entry marked DELETE with the current time, adds
    /// the entry to FirewallController.IgnoreForSelfAdding and then calls Update on the item view
    /// model.
    /// </summary>
    public static void NewItem(object obj = null)
    {
        Application.Current.Dispatcher.Invoke(delegate
        {
            ItemEditDialog itemEditDialog = new();
            ItemEditViewModel itemEditViewModel = new();
            itemEditDialog.DataContext = itemEditViewModel;
            MainViewModel.This.DarkVisibility = Visibility.Visible;
            MessageBoxResult messageBoxResult = AbMessageBox.ShowDialog(itemEditDialog);
            MainViewModel.This.DarkVisibility = Visibility.Collapsed;
            if (messageBoxResult == MessageBoxResult.OK)
            {
                BackupController.AddEntryToBackUp(new BackupAutostartEntry(itemEditViewModel.ItemViewModel.GetEntry(), DateTime.Now, BackupAutostartEntry.ToDoEnum.DELETE));
                FirewallController.IgnoreForSelfAdding.Add(itemEditViewModel.ItemViewModel.GetEntry());
                itemEditViewModel.ItemViewModel.Update();
            }
        });
    }

    #endregion Static Methods

    #region PrivateMethods

    private void OnLanguageChanged(LanguageMeta newLanguage)
    {
        UpdateSeries();
    }

    /// <summary>
    /// Re-raises the firewall view model's changes under this class's wrapper property names, so
    /// bindings to ActiveFirewall and FirewallStatus refresh.
    /// </summary>
    private void MFirewallViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MFirewallViewModel.ActiveFirewall))
        {
            InvokePropertyChanged(nameof(ActiveFirewall));
        }
        else if (e.PropertyName == nameof(MFirewallViewModel.FirewallStatus))
        {
            InvokePropertyChanged(nameof(FirewallStatus));
        }
    }

    /// <summary>
    /// Writes a snapshot of every current start-up entry as a CREATE backup with no date, replacing
    /// the file's previous contents.
    /// </summary>
    public static void SaveAutoStartList()
    {
        var entries = new List<IAutostartEntry>(AutostartLogic.GetStartupEntries());
        var backups = new List<BackupAutostartEntry>();
        foreach (var entry in entries)
        {
            backups.Add(new BackupAutostartEntry(entry, null, BackupAutostartEntry.ToDoEnum.CREATE));
        }
        JSONHelper.WriteToJsonFile(StringConstants.FirewallLastEntriesFileName, backups);
    }

    /// <summary>
    /// Needs This to be set. It does nothing while the firewall is disabled or paused; otherwise
    /// FirewallController.CheckForNewItems runs before the snapshot is written.
    /// </summary>
    public static void LoadBackupList()
    {
        if (This.MFirewallViewModel.FirewallStatus == FirewallStatus.Disabled || (This.MFirewallViewModel.FirewallStatus == FirewallStatus.Paused)) return;
        FirewallController.CheckForNewItems();

        SaveAutoStartList();
    }

    /// <summary>
    /// After the new Lazy is set, the two notifications make bindings read it again, and that read
    /// builds a fresh chart.
    /// </summary>
    private void UpdateSeries()
    {
        _seriesCollection = new Lazy<SeriesCollection>(BuildSeries);
        InvokePropertyChanged(nameof(SeriesCollection));
        InvokePropertyChanged(nameof(LegendEntries));
    }

    /// <summary>
    /// Entries with any other status, such as Undefined, are counted in no slice. For example, the
    /// statuses Active, Active, Deactive and Undefined with 2 blocked entries give the values 2, 1,
    /// 0 and 2.
    /// </summary>
    private static SeriesCollection BuildSeries()
    {
        SeriesCollection res = new();
        double delayed = 0;
        double activeReal = 0;
        double deactivated = 0;
        double blocked = FirewallController.GetBlockedEntries().Count;
        foreach (StartItemViewModel entry in _startItemViewModels.Where(i => !i.IsHiddenByDefault()))
        {
            if (entry.AutostartEntry.Status == Status.Delayed) delayed++;
            else if (entry.AutostartEntry.Status == Status.Deactive) deactivated++;
            else if (entry.AutostartEntry.Status == Status.Active) activeReal++;
        }
        // Each slice is outlined with the panel background 7 pixels wide, which draws gaps between
        // slices.
        Brush? strokeBrush = Application.Current.Resources["DashboardPanel.InnerPanel.Background"] as Brush;
        // The series order is Activated, Deactivated, Delayed, Blocked; LegendEntries keeps this
        // order.
        res.Add(
            new PieSeries
            {
                Title = LanguageHelper.GetString("Activated"),
                Values = new ChartValues<ObservableValue>
                {
                    new ObservableValue(activeReal)
                },
                Fill = Application.Current.Resources["PieChart.Series.Active"] as Brush,
                Stroke = strokeBrush,
                StrokeThickness = 7,
            }
        );
        res.Add(
            new PieSeries
            {
                Title = LanguageHelper.GetString("Deactivated"),
                Values = new ChartValues<ObservableValue>
                {
                    new ObservableValue(deactivated)
                },
                Fill = Application.Current.Resources["PieChart.Series.Inactive"] as Brush,
                Stroke = strokeBrush,
                StrokeThickness = 7
            }
        );
        res.Add(
            new PieSeries
            {
                Title = LanguageHelper.GetString("Delayed"),
                Values = new ChartValues<ObservableValue>
                {
                    new ObservableValue(delayed)
                },
                Fill = Application.Current.Resources["PieChart.Series.Delayed"] as Brush,
                Stroke = strokeBrush,
                StrokeThickness = 7
            }
        );

        res.Add(
            new PieSeries
            {
                Title = LanguageHelper.GetString("Blocked"),
                Values = new ChartValues<ObservableValue>
                {
                    new ObservableValue(blocked)
                },
                Fill = Application.Current.Resources["PieChart.Series.Blocked"] as Brush,
                Stroke = strokeBrush,
                StrokeThickness = 7
            }
        );
        return res;
    }

    private static void ReloadStartList()
    {
        // Merges fresh entries into the shared collection, then removes items missing from the
        // fresh list. It then reapplies the filter, sends the final list to
        // RecomendationController and rebuilds the chart.
        List<IAutostartEntry> entries = new List<IAutostartEntry>(AutostartLogic.GetStartupEntries());
        IAutostartEntry firewallEntry = FirewallController.GetFirewallEntry();
        // InsertEntry puts new items at index 0, so sorting in descending order leaves them
        // ascending at the top. For example, B, A, C is sorted to C, B, A, and inserting each at
        // the front gives A, B, C.
        entries = entries.OrderByDescending(a => a.Name).ToList();

        foreach (IAutostartEntry entry in entries)
        {
            // The firewall's own entry is excluded if either its path or its name matches.
            if (firewallEntry.Path.Equals(entry.Path)) continue;
            if (firewallEntry.Name.Equals(entry.Name)) continue;

            InsertEntry(new StartItemViewModel(entry));
        }

        // Removal requires an exact, untrimmed match on both path and name, whereas InsertEntry
        // compares trimmed values.
        List<StartItemViewModel> toRemove = new();
        foreach (StartItemViewModel itemViewModel in _startItemViewModels)
        {
            bool found = false;
            foreach (IAutostartEntry entry in entries)
            {
                if (itemViewModel.Path.Equals(entry.Path) && itemViewModel.MName.Equals(entry.Name))
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                toRemove.Add(itemViewModel);
            }
        }
        // Removal happens in a separate loop because removing while enumerating the collection
        // would throw; each removed item's LanguageChanged handler is also detached.
        foreach (StartItemViewModel itemViewModel in toRemove)
        {
            _startItemViewModels.Remove(itemViewModel);
            AbstractApplication.Language.LanguageChanged -= itemViewModel.OnLanguageChanged;
        }

        if (This != null)
        {
            // Re-running the Filter setter pushes the text to the new items too.
            This.Filter = This.Filter;
            This.InvokePropertyChanged(nameof(TotalEntriesCount));
        }
        
        // The list sent to the server is built after removal, so it holds exactly the items that
        // remain.
        List<IAutostartEntry> entriesForRecommendation = new();
        foreach (StartItemViewModel itemViewModel in _startItemViewModels)
        {
            entriesForRecommendation.Add(itemViewModel.AutostartEntry);
        }

        RecomendationController.UpdateProgramsOnServer(entriesForRecommendation);
        // Runs last so that the chart counts the final list.
        This.UpdateSeries();
    }

    /// <summary>
    /// Matches on trimmed path and name. A match is refreshed in place through SetValues, and the
    /// new instance is discarded after its LanguageChanged handler is detached. With no match, a
    /// new EntryComment carrying the path is appended and the item is inserted at the top.
    /// </summary>
    private static void InsertEntry(StartItemViewModel startItemViewModel)
    {
        bool found = false;
        foreach (StartItemViewModel itemViewModel in _startItemViewModels)
        {
            if (!itemViewModel.Path.Trim().Equals(startItemViewModel.Path.Trim()) || !itemViewModel.MName.Trim().Equals(startItemViewModel.MName.Trim())) continue;
            found = true;
            // An existing item is updated in place to keep its identity and its bindings; the new
            // row is dropped.
            itemViewModel.SetValues(startItemViewModel.AutostartEntry);
            AbstractApplication.Language.LanguageChanged -= startItemViewModel.OnLanguageChanged;
            break;
        }
        if (!found)
        {
            if (EntryComments == null) EntryComments = new List<EntryComment>();
            EntryComment entryComment = new EntryComment { EntryPath = startItemViewModel.Path };
            EntryComments.Add(entryComment);
            _startItemViewModels.Insert(0, startItemViewModel);
        }
    }

    #endregion PrivateMethods
}
