/*
 * Code-behind for the start-items list that adds toolbar behavior: a drop-down button opens its
 * context menu beneath itself, and the refresh and add buttons show hover popups. One PopupArrow
 * is shared by both hover handlers and re-targeted to whichever image the mouse entered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AbCommons.Commands;

namespace StartupStar.View.Views
{
    /// <summary>
    /// Interaction logic for StartItemsView.xaml
    /// </summary>
    public partial class StartItemsView : UserControl
    {
        public StartItemsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigned when the button loads rather than in markup; running the command anchors the
        /// button's ContextMenu below the button and then opens it.
        /// </summary>
        private void DropDownButtonLoaded(object sender, RoutedEventArgs e)
        {
            (sender as Button).Command = new RelayCommand(a =>
            {
                var senderAsFrameworkElement = sender as FrameworkElement;
                senderAsFrameworkElement.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                senderAsFrameworkElement.ContextMenu.PlacementTarget = senderAsFrameworkElement;
                (sender as Button).ContextMenu.IsOpen = true;
            });
        }

        private void RefreshButtonOnMouseEnter(object sender, MouseEventArgs e)
        {
            PopupRefreshButton.IsOpen = true;
            // Centers the arrow under the image; for example, a 32-wide image and a 10-wide arrow
            // give 16 - 5 = 11.
            PopupArrow.HorizontalOffset = RefreshButtonImage.ActualWidth / 2 - ArrowWhiteImage.Width / 2;
            PopupArrow.VerticalOffset = 1;
            PopupArrow.PlacementTarget = RefreshButtonImage;
            PopupArrow.IsOpen = true;
        }

        /// <summary>
        /// Closes the arrow as well, since the add button uses the same arrow popup.
        /// </summary>
        private void RefreshButtonOnMouseLeave(object sender, MouseEventArgs e)
        {
            PopupRefreshButton.IsOpen = false;
            PopupArrow.IsOpen = false;
        }

        private void AddButtonOnMouseEnter(object sender, MouseEventArgs e)
        {
            PopupAddButton.IsOpen = true;
            PopupArrow.HorizontalOffset = AddButtonImage.ActualWidth / 2 - ArrowWhiteImage.Width / 2;
            PopupArrow.VerticalOffset = 1;
            PopupArrow.PlacementTarget = AddButtonImage;
            PopupArrow.IsOpen = true;
        }

        private void AddButtonOnMouseLeave(object sender, MouseEventArgs e)
        {
            PopupAddButton.IsOpen = false;
            PopupArrow.IsOpen = false;
        }
    }
}
