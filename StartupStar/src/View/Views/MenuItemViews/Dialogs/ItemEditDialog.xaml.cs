/*
 * Connects the item-edit dialog to its view model once the dialog has loaded. The view model gets
 * the header element and each child of the content panel, so it can work on those elements
 * directly.
 */
using AbCommons.Commands;
using AbCommons.Interfaces;
using MinoDor;
using StartupStar.ViewModel.ViewModels;
using StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem;
using log4net;
using System.Windows;
using System.Windows.Controls;
using StartupStar.View.Controls.General;
using System.Xml.Serialization;
using System.Text.Encodings.Web;
using LordaNia;

namespace StartupStar.View.Views.MenuItemViews.Dialogs
{
	/// <summary>
	/// Interaction logic for ItemEditDialog.xaml
	/// </summary>
	public partial class ItemEditDialog : UserControl
	{
		public ItemEditDialog()
		{
			InitializeComponent();
			this.Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// If the DataContext is not an ItemEditViewModel, nothing is handed over.
			var viewModel = (DataContext as ItemEditViewModel);
			if (viewModel != null)
			{
				viewModel.ExamplePanel = MenuHead;

				// Children are added in their panel order.
				foreach (UIElement child in MenuContentPanel.Children)
				{
					viewModel.Panels.Add(child as FrameworkElement);
				}
			}
		}
	}
}
