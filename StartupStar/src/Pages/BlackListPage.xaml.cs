/*
 * Lists the blocked entries from the block logic, sorted by name, and lets the user remove an
 * entry or change it by toggling its checkbox. Each row handler walks up from the clicked control
 * to the ListBoxItem that hosts it and reads the BlockEntry from that item's Content.
 */
namespace StartupStar.Pages {

	using StartupStar.Controls;
	using StartupStarLogic;
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for BlackListPage.xaml
	/// </summary>
	public partial class BlackListPage : UserControl {

		#region public Events

		/// <summary>
		/// A public delegate field, not an event. Outside code assigns or adds handlers to it, and
		/// buttonBack_Click calls it only when it is not null.
		/// </summary>
		public System.Windows.RoutedEventHandler BackClick;

		#endregion public Events

		#region private Member

		private StartupStarLogic.Logic _logic;

		#endregion private Member

		#region Constructors

		public BlackListPage(StartupStarLogic.Logic logic) {
			_logic = logic;
			InitializeComponent();

			list.ItemsSource = logic.BlockLogic.BlockedItems;
			// The sort is applied to the list's view, not to BlockedItems, so the bound collection
			// keeps its own order.
			list.Items.SortDescriptions.Clear();
			list.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
		}

		#endregion Constructors

		#region private Methods

		private void buttonBack_Click(object sender, System.Windows.RoutedEventArgs e) {
			if (BackClick != null) {
				BackClick(sender, e);
			}
		}

		private void Link_Click(object sender, EventArgs e) {
			Link link = sender as Link;
			if (link != null) {
				// Templated controls have no direct link to their data, so the hosting ListBoxItem
				// gives the row's BlockEntry.
				ListBoxItem lbi = C.FindVisualParent<ListBoxItem>(link);
				if (lbi != null) {
					BlockEntry entry = lbi.Content as BlockEntry;
					if (entry != null) {
						_logic.BlockLogic.RemoveEntry(entry);
					}
				}
			}
		}


		private void CheckBox_Checked(object sender, System.Windows.RoutedEventArgs e) {
			CheckBox checkBox = sender as CheckBox;
			if (checkBox != null) {
				ListBoxItem lbi = C.FindVisualParent<ListBoxItem>(checkBox);
				if (lbi != null) {
					object item = lbi.Content;
					BlockEntry entry = lbi.Content as BlockEntry;
					if (entry != null) {
						// ChangeEntry takes no argument, so the entry only gates the call. The
						// same applies to the unchecked handler.
						_logic.BlockLogic.ChangeEntry();
					}
				}
			}
		}

		private void CheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
			CheckBox checkBox = sender as CheckBox;
			if (checkBox != null) {
				ListBoxItem lbi = C.FindVisualParent<ListBoxItem>(checkBox);
				if (lbi != null) {
					object item = lbi.Content;
					BlockEntry entry = lbi.Content as BlockEntry;
					if (entry != null) {
						_logic.BlockLogic.ChangeEntry();
					}
				}
			}
		}


		#endregion private Methods

	}
}
