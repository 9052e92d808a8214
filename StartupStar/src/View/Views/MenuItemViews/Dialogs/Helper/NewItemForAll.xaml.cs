/*
 * Code-behind for a user control whose constructor only builds the XAML-defined content, adding no
 * handlers.
 */
using System.Windows;
using System.Windows.Controls;
using AbCommons.Commands;

namespace StartupStar.View.Views.MenuItemViews.Dialogs.Helper
{
	/// <summary>
	/// Interaction logic for NewItemForAll.xaml
	/// </summary>
	public partial class NewItemForAll : UserControl
	{ 
		public NewItemForAll()
		{
			InitializeComponent();
		}
	}
}
