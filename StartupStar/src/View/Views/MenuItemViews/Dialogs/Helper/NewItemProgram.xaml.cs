/*
 * Code-behind for a user control whose constructor only builds the content declared in its XAML,
 * with no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AbCommons.Commands;
using AbCommons.Interfaces;
using MinoDor;

namespace StartupStar.View.Views.MenuItemViews.Dialogs.Helper
{
	/// <summary>
	/// Interaction logic for NewItemProgram.xaml
	/// </summary>
	public partial class NewItemProgram : UserControl
	{
		public NewItemProgram()
		{
			InitializeComponent();
		}
	}
}
