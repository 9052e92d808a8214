using System.Windows;
using System.Windows.Controls;
using AbCommons.Commands;

namespace StartupStar.View.Views.MenuItemViews.Dialogs.Helper
{
	/// <summary>
	/// Interaction logic for NewItemName.xaml
	/// </summary>
	public partial class NewItemName : UserControl
	{
		/// <summary>
		/// This step view has no code-behind logic; its content comes from XAML.
		/// </summary>
		public NewItemName()
		{
			InitializeComponent();
		}
	}
}
