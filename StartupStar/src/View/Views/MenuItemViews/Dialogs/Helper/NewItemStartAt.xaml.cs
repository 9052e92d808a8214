using System.Windows;
using System.Windows.Controls;
using AbCommons.Commands;
using MinoDor;

namespace StartupStar.View.Views.MenuItemViews.Dialogs.Helper
{
	/// <summary>
	/// Interaction logic for NewItemStartAt.xaml
	/// </summary>
	public partial class NewItemStartAt: UserControl
	{
		public NewItemStartAt()
		{
			InitializeComponent();
		}

        /// <summary>
        /// This Loaded handler is empty and does nothing when the foot control loads.
        /// </summary>
        private void MMenuItemEditDetailsFoot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The weekday and month buttons open their context menu below them on a left click, as
        /// the monthly schedule's pickers do.
        /// </summary>
        private void DropDownButtonLoaded(object sender, RoutedEventArgs e) => MMenuItemEditDetailsFoot.OpenContextMenuOnClick(sender, e);
    }
}
