/*
 * WPF control code-behind that relays a click from its markup to whatever handler the host assigns
 * to BlackListClick.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;


namespace StartupStar.Pages
{
	/// <summary>
	/// Interaction logic for BackgroundGuardPage.xaml
	/// </summary>
	public partial class BackgroundGuardPage : UserControl
	{
		#region public fields 

		public EventHandler BlackListClick;
		#endregion
		#region constructors

		public BackgroundGuardPage() {
			InitializeComponent();
		}

		#endregion
		#region event handlers

		private void linkShowBlockedEntries_Click(object sender, EventArgs e) {
			// The call is skipped when no handler is assigned, and sender and arguments pass
			// through unchanged.
			if (BlackListClick != null) {
				BlackListClick(sender, e);
			}
		}
		#endregion
	}
}
