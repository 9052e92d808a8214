/*
 * Keeps the backup page's restore controls in step with the backup store and shows a loading
 * overlay while the logic works. The Logic instance raises WorkStarted and WorkFinished, possibly
 * off the UI thread, and both handlers hand the change to the overlay's dispatcher. checkBackups
 * rebuilds the buttons and the date list. It runs at construction, whenever the backup collection
 * changes, and on every language change so that labels built from language strings pick up the new
 * text. Both restore buttons collect the backups made since a cut-off time and pass them to
 * Logic.Restore, skipping the call when there are none.
 */
namespace StartupStar.Pages {
	using StartupStarLogic;
	using StartupStarLogic.Backup;
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;

	public partial class BackupPage : UserControl {

		#region private Member

		private Logic _logic;

		#endregion private Member

		#region Constructors

		public BackupPage(Logic logic) {
			InitializeComponent();
			_logic = logic;
			_logic.WorkStarted += new EventHandler(_logic_WorkStarted);
			_logic.WorkFinished += new FinishedEvent(_logic_WorkFinished);

			checkBackups();
			logic.BackupLogic.BackupItems.CollectionChanged += new NotifyCollectionChangedEventHandler(BackupItems_CollectionChanged);

			LoadingAnimation.Margin = new Thickness(0);

			AbSettings.G.CurrentLanguageChanged += new EventHandler(LanguageChanged);
		}

		#endregion Constructors

		#region private Methods

		private void LanguageChanged(object o, EventArgs args) {
			checkBackups();
		}

		/// <summary>
		/// When called off the UI thread, it queues itself with the same arguments on the overlay's
		/// dispatcher, so the UI changes run on the thread that owns the controls.
		/// </summary>
		private void _logic_WorkFinished(string error, List<string> errorItems, bool translate) {
			if (LoadingAnimation.Dispatcher.CheckAccess()) {
				this.LoadingAnimation.Visibility = Visibility.Collapsed;
				this.Animation.AnimationStop();
			} else {
				LoadingAnimation.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
					_logic_WorkFinished(error, errorItems, translate);
				}));
			}
		}

		private void _logic_WorkStarted(object sender, EventArgs e) {
			if (LoadingAnimation.Dispatcher.CheckAccess()) {
				Animation.AnimationStart();
				this.LoadingAnimation.Visibility = Visibility.Visible;
			} else {
				LoadingAnimation.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
					Animation.AnimationStart();
					this.LoadingAnimation.Visibility = Visibility.Visible;
				}));
			}
		}

		private void BackupItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			checkBackups();
		}

		/// <summary>
		/// Enables the "since last start" button only if backups exist since C.StartTime. It then
		/// refills the date list, newest first, or shows a single disabled placeholder entry.
		/// </summary>
		private void checkBackups() {
			List<BackupItem> backupLastStart = _logic.BackupLogic.GetBackupsSince(C.StartTime);
			if (backupLastStart != null && backupLastStart.Count > 0) {
				buttonLastStart.IsEnabled = true;
				textBlockNoItemsSinceStart.Visibility = Visibility.Hidden;
			} else {
				buttonLastStart.IsEnabled = false;
				textBlockNoItemsSinceStart.Visibility = Visibility.Visible;
			}

			Dictionary<DateTime, int> backupList = _logic.BackupLogic.GetBackupList();
			if (backupList != null && backupList.Count > 0) {
				buttonRestoreDate.IsEnabled = true;
				comboBoxDate.IsEnabled = true;
				comboBoxDate.Items.Clear();

				List<DateTime> dateTimes = new List<DateTime>(backupList.Keys);
				dateTimes.Sort();
				dateTimes.Reverse();
				foreach (DateTime date in dateTimes) {
					// The label shows only the day, but Tag keeps the full DateTime, which the
					// restore button uses as its cut-off. A key whose count is 3 reads as the date
					// followed by "(3 " and the BackupChanges text.
					string s = date.Date.ToString("dd.MM.yyyy") + " (" + backupList[date] + " " + C.L.BackupChanges + ")";
					ComboBoxItem item = new ComboBoxItem();
					item.Content = s;
					item.Tag = date;
					comboBoxDate.Items.Add(item);
				}
				comboBoxDate.SelectedIndex = 0;
			} else {
				buttonRestoreDate.IsEnabled = false;
				comboBoxDate.IsEnabled = false;

				comboBoxDate.Items.Clear();
				// The placeholder is a plain string, not a ComboBoxItem, so
				// buttonRestoreDate_Click's cast would give null for it.
				comboBoxDate.Items.Add(C.L.BackupNoChanges);
				comboBoxDate.SelectedIndex = 0;
			}
		}
		#endregion private Methods

		#region EventHandler

		private void buttonRestoreDate_Click(object sender, RoutedEventArgs e) {
			ComboBoxItem backupToRestore = comboBoxDate.SelectedItem as ComboBoxItem;
			if (backupToRestore != null) {
				DateTime dateTime = (DateTime)backupToRestore.Tag;
				// Restores every backup made since the chosen time, not only the changes from that
				// one day.
				List<BackupItem> backupLastStart = _logic.BackupLogic.GetBackupsSince(dateTime);
				if (backupLastStart != null && backupLastStart.Count > 0) {
					_logic.Restore(backupLastStart);
				}
			}
		}

		private void buttonLastStart_Click(object sender, RoutedEventArgs e) {
			List<BackupItem> backupLastStart = _logic.BackupLogic.GetBackupsSince(C.StartTime);
			if (backupLastStart != null && backupLastStart.Count > 0) {
				_logic.Restore(backupLastStart);
			}
		}

		#endregion EventHandler
	}
}
