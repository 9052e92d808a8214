using System.Windows;
using System.Windows.Controls;
using AbCommons.Commands;
using AbCommons.Events;
using AbCommons.Enums;
using AbLog.Log;

namespace StartupStar.View.Views.MenuItemViews.Dialogs.Helper
{
	/// <summary>
	/// Interaction logic for NewItemAsAdmin.xaml
	/// </summary>
	public partial class NewItemAsAdmin : UserControl
	{
		/// <summary>
		/// This step view has no code-behind logic; its content and bindings come from XAML.
		/// </summary>
		public NewItemAsAdmin()
		{
			InitializeComponent();
		}
	}
}
