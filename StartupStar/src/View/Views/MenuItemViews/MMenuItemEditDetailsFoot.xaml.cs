using System.Windows;
using System.Windows.Controls;
using AbCommons.Commands;

namespace StartupStar.View.Views.MenuItemViews
{
    /// <summary>
    /// Interaction logic for MMenuItemEditDetailsFoot.xaml
    /// </summary>
    public partial class MMenuItemEditDetailsFoot : UserControl
	{
		public MMenuItemEditDetailsFoot()
		{
			InitializeComponent();
		}

		private void DropDownButtonLoaded(object sender, RoutedEventArgs e) => OpenContextMenuOnClick(sender, e);

		/// <summary>
		/// Each drop-down button gets its command when it loads, so clicking it opens its own
		/// context menu instead of needing a right-click. The start-at page's pickers use it too.
		/// </summary>
		internal static void OpenContextMenuOnClick(object sender, RoutedEventArgs e)
		{
			(sender as Button).Command = new RelayCommand(a =>
			{
				var s = sender as FrameworkElement;
				// Placement and target are set before opening so the menu drops directly below the
				// clicked button.
				s.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				s.ContextMenu.PlacementTarget = s;
				(sender as Button).ContextMenu.IsOpen = true;
				return;
			});
		}
	}
}
