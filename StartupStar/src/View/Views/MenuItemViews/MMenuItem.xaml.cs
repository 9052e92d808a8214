/*
 * Code-behind for one menu item that links the view to the StartItemViewModel in its DataContext.
 * Mouse hovers over the item and over its delete button switch visibility flags on the view model.
 * Loaded handlers pass named controls such as the expanders, the comment RichTextBox and the
 * drop-down button to the view model. The comment text is written into the RichTextBox when it
 * loads and copied back after each change.
 */
using AbCommons.Commands;
using MinoDor;
using log4net;
using StartupStar.ViewModel.ViewModels;
using StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LordaNia;
using StartupStar.View.Controls.General;

namespace StartupStar.View.Views.MenuItemViews
{
    /// <summary>
    /// Interaction logic for MMenuItem.xaml
    /// </summary>
    public partial class MMenuItem : UserControl
    {
		private FrameworkElement _sButton;

		public MMenuItem()
		{
			InitializeComponent();
			Loaded += OnLoaded;
			// SpeichernCommand runs OpenCloseBearbeitenOrt, which opens the context menu of
			// _sButton only when that field is set.
			SpeichernCommand = new RelayCommand(OpenCloseBearbeitenOrt);

			//show selection
			Master.MouseEnter += OnMouseEnter;
			Master.MouseLeave += OnMouseLeave;

			DeleteButton.MouseEnter += OnDeleteButtonMouseEnter;
			DeleteButton.MouseLeave += OnDeleteButtonMouseLeave;
		}

		/// <summary>
		/// These hover handlers cast DataContext directly and throw if it is not a
		/// StartItemViewModel.
		/// </summary>
		private void OnMouseEnter(object sender, MouseEventArgs e)
		{
			((StartItemViewModel)DataContext).ShowSelection = Visibility.Visible;
		}
		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			((StartItemViewModel)DataContext).ShowSelection = Visibility.Hidden;
		}
		private void OnDeleteButtonMouseEnter(object sender, MouseEventArgs e)
		{
			((StartItemViewModel)DataContext).DeleteMouseOverShow = Visibility.Visible;
		}
		private void OnDeleteButtonMouseLeave(object sender, MouseEventArgs e)
		{
			((StartItemViewModel)DataContext).DeleteMouseOverShow = Visibility.Hidden;
		}
		private void OpenCloseBearbeitenOrt(object obj)
		{
			if (_sButton != null)
			{
				_sButton.ContextMenu.IsOpen = true;
			}
		}

		/// <summary>
		/// Any failure while handing over the expanders is logged through AbstractApplication.Log
		/// and does not leave the Loaded event.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs args)
		{
			try
			{
				StartItemViewModel viewModel = (DataContext as StartItemViewModel);
				if (viewModel != null)
				{
					viewModel.DetailsBearbeitenExpander = DetailsBearbeiten;
					viewModel.DetailsExpander = DetailsExpander;
				}
			}
			catch (Exception ex)
			{
				AbstractApplication.Log.Error("Error on menuitem: ", ex);
			}
		}

		//Kommentar
		private void RTBTextChanged(object sender, TextChangedEventArgs e)
		{
			StartItemViewModel viewModel = (DataContext as StartItemViewModel);
			if (viewModel != null)
			{
				// Reads the box through the view model's RTBKommentar rather than the sender, so
				// RichtextBoxIsLoaded must have stored it first.
				TextRange textRange = new TextRange(viewModel.RTBKommentar.Document.ContentStart, viewModel.RTBKommentar.Document.ContentEnd);
				// The document's last paragraph ends in a line break that is not part of the comment.
				string text = textRange.Text;
				// For example, typing "Hi" gives "Hi\r\n" from the range, and "Hi" is stored; text
				// without that ending is stored unchanged.
				viewModel.Kommentar = text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
			}
		}

		private void RichtextBoxIsLoaded(object sender, RoutedEventArgs e)
		{
			StartItemViewModel viewModel = (DataContext as StartItemViewModel);
			// Stores the box on the view model before filling it, which RTBTextChanged depends on;
			// a null Kommentar is shown as empty text.
			viewModel.RTBKommentar = (sender as RichTextBox);
			TextRange textRange = new TextRange(viewModel.RTBKommentar.Document.ContentStart, viewModel.RTBKommentar.Document.ContentEnd);
			textRange.Text = viewModel.Kommentar ?? "";
		}

		private void StartArtExpanderLoaded(object sender, RoutedEventArgs e)
		{
			(DataContext as StartItemViewModel).StartArtExpander = (sender as MyExpander);
		}

		private void StartConfigExpanderLoaded(object sender, RoutedEventArgs e)
		{
			(DataContext as StartItemViewModel).StartConfigExpander = (sender as MyExpander);
		}

		public ICommand SpeichernCommand { get; }

		/// <summary>
		/// The command is attached when the button loads. On a click it records the button as
		/// CbButton, then opens the button's context menu directly below it.
		/// </summary>
		private void DropDownButtonLoaded(object sender, RoutedEventArgs e)
		{
			(sender as Button).Command = new RelayCommand(a =>
			{
				StartItemViewModel viewModel = (DataContext as StartItemViewModel);
				if (viewModel != null)
				{
					viewModel.CbButton = (sender as Button);
				}

				var s = sender as FrameworkElement;
				s.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
				s.ContextMenu.PlacementTarget = s;
				(sender as Button).ContextMenu.IsOpen = true;
				return;
			});
		}
	}
}
