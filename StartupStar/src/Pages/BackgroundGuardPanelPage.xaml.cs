/*
 * Hosts two pages in one form switcher: the background guard page and the blacklist page, both
 * built once in the constructor and reused. The guard page's blacklist event slides the blacklist
 * in, and the blacklist's back event slides the guard page back. A flag records which page is
 * showing.
 */
namespace StartupStar.Pages {

	using GuiUtils;
	using System;
	using System.Windows.Controls;

	public partial class BackgroundGuardPanelPage : UserControl {

		#region private Member

		/// <summary>
		/// True only while the blacklist page is showing. The two click handlers and
		/// ShowGuardMainPage keep it in step with the switcher.
		/// </summary>
		private bool _blacklistSelected = false;

		#endregion private Member

		#region private Member

		private BackgroundGuardPage _backgroundGuard;
		private BlackListPage _blackListPage;

		#endregion private Member

		#region Constructors

		public BackgroundGuardPanelPage(StartupStarLogic.Logic logic) {
			InitializeComponent();

			_backgroundGuard = new BackgroundGuardPage();
			_backgroundGuard.BlackListClick += new EventHandler(blackList_Click);

			_blackListPage = new BlackListPage(logic);
			_blackListPage.BackClick += new System.Windows.RoutedEventHandler(Back_Click);

			formSwitcher.ShowForm(_backgroundGuard);
		}

		#endregion Constructors

		#region public Methods

		/// <summary>
		/// Returns to the guard page only if the blacklist is showing, so a repeat call does not
		/// show the guard page again.
		/// </summary>
		public void ShowGuardMainPage() {

			if (_blacklistSelected) {
				formSwitcher.ShowForm(_backgroundGuard);
				_blacklistSelected = false;
			}
		}

		#endregion public Methods

		#region private Methods

		void blackList_Click(object sender, EventArgs e) {
			formSwitcher.ShowForm(_blackListPage, FormSwitcher.MoveingTypes.LeftToRight);
			_blacklistSelected = true;
		}

		private void Back_Click(object sender, System.Windows.RoutedEventArgs e) {
			formSwitcher.ShowForm(_backgroundGuard, FormSwitcher.MoveingTypes.LeftToRight);
			_blacklistSelected = false;
		}

		#endregion private Methods
	}
}
