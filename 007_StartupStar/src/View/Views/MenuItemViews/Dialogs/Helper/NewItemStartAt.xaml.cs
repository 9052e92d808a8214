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
    }
}
