/*
 * Hosts the startup entries page and the new-item page in a form switcher, moving between them on
 * their NewItemClicked and Back events. The work events from Logic and from the entries page share
 * one pair of handlers. WorkStarted shows a loading animation. WorkFinished hides it and turns the
 * error key and the list of failed items into a message box. Both handlers move to the UI thread
 * through the animation's dispatcher when they are called from another thread.
 */
namespace StartupStar.Pages {
	using GuiUtils;
	using StartupStar.Controls;
	using StartupStarLogic;
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;

	public partial class MainPage : UserControl {
		#region private Member
		StartentiresPage _startentiresPage;
		NewItemPage _newItemPage;
		#endregion private Member

		#region public Member

		public delegate void NextPrimeDelegate();

		#endregion public Member

		#region Constructors

		public MainPage(Logic logic) {
			InitializeComponent();
			_startentiresPage = new StartentiresPage(logic);

			logic.WorkStarted += new EventHandler(logic_WorkStarted);
			logic.WorkFinished += new FinishedEvent(logic_WorkFinished);

			_startentiresPage.NewItemClicked += new EventHandler(_startentiresPage_NewItemClicked);
			_startentiresPage.WorkStarted += new EventHandler(logic_WorkStarted);
			_startentiresPage.WorkFinished += new FinishedEvent(logic_WorkFinished);


			_newItemPage = new NewItemPage(logic); 
			_newItemPage.Back += new EventHandler(_newItemPage_Back);
		
			formSwitcher.ShowForm(_startentiresPage);
		}

		#endregion Constructors

		#region private Methods

		/// <summary>
		/// A non-empty error is a key: "ErrorOccur", "RestoreComplete" and "LoadingError" map to
		/// language strings, and any other text is shown as given. An empty error with failed items
		/// lists those items. An empty error with no items only hides the animation.
		/// </summary>
		private void logic_WorkFinished(string error, List<string> errorItems, bool translate) {
			if (this.LoadingAnimation.Dispatcher.CheckAccess()) {
				this.LoadingAnimation.Visibility = Visibility.Collapsed;
				Animation.AnimationStop();

				if (!string.IsNullOrEmpty(error)) {
					if (error.Equals("ErrorOccur")) {
						IMessageBox.Show(C.L.ErrorOccur, IMessageBoxImage.Error, MessageBoxButton.OK);
					} else if (error.Equals("RestoreComplete")) {
						IMessageBox.Show(C.L.RestoreComplete, IMessageBoxImage.Info, MessageBoxButton.OK);
					} else if (error.Equals("LoadingError")) {
						// Joins the failed locations after a header line. The EndsWith check puts
						// a comma before each name except the first. For example,
						// "AutostartFolder" and "TaskScheduler" give the header, a newline, then
						// the two location texts joined by ", ".
						if (errorItems != null && errorItems.Count > 0) {
							string items = C.L.LoadingErrorOccur + "\r\n";
							if (errorItems.Contains("Registry")) {
								items += C.L.LocationRegistry;
							}
							if (errorItems.Contains("AutostartFolder")) {
								if (!items.EndsWith("\r\n")) {
									items += ", ";
								}
								items += C.L.LocationAutostartFolder;
							}
							if (errorItems.Contains("TaskScheduler")) {
								if (!items.EndsWith("\r\n")) {
									items += ", ";
								}
								items += C.L.LocationTaskScheduler;
							}
							IMessageBox.Show(items, IMessageBoxImage.Error, MessageBoxButton.OK);
						} else {
							// A LoadingError key with no failed items falls back to the generic
							// error text.
							IMessageBox.Show(C.L.ErrorOccur, IMessageBoxImage.Error, MessageBoxButton.OK);
						}
					} else {
						IMessageBox.Show(error, IMessageBoxImage.Error, MessageBoxButton.OK);
					}
				} else {
					if (errorItems != null && errorItems.Count > 0) {
						string items = C.L.ItemError + "\r\n";
						// Joins the item names with ", " and adds no comma after the last one.
						for (int i = 0; i < errorItems.Count; i++) {
							items += errorItems[i];
							if (i < errorItems.Count - 1) {
								items += ", ";
							}
						}
						IMessageBox.Show(items, IMessageBoxImage.Error, MessageBoxButton.OK);
					}
				}

			} else {
				this.LoadingAnimation.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate {
					logic_WorkFinished(error, errorItems, translate);
				});
			}
		}

		private void logic_WorkStarted(object sender, EventArgs e) {
			if (this.LoadingAnimation.Dispatcher.CheckAccess()) {
				Animation.AnimationStart();
				this.LoadingAnimation.Visibility = Visibility.Visible;
			} else {
				this.LoadingAnimation.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate {
					Animation.AnimationStart();
					this.LoadingAnimation.Visibility = Visibility.Visible;
				});
			}
		}

		#endregion private Methods

		#region EventHandler

		private void _newItemPage_Back(object sender, EventArgs e) {
			formSwitcher.ShowForm(_startentiresPage, FormSwitcher.MoveingTypes.LeftToRight);
		}
		private void _startentiresPage_NewItemClicked(object sender, EventArgs e) {
			formSwitcher.ShowForm(_newItemPage, FormSwitcher.MoveingTypes.LeftToRight);
		}

		#endregion EventHandler
	}
}
