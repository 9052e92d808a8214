/*
 * Detail panel in which ButtonKommentSave appears only while a focus-tracked element holds focus;
 * the file also defines myScroll, a ScrollViewer subclass that adds no behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace StartupStar.View.Views
{
    /// <summary>
    /// Interaction logic for MMenuItemDetails.xaml
    /// </summary>
    public partial class MMenuItemDetails : UserControl
    {
        private Style style;

        public MMenuItemDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Paired with the lost-focus handler below, which collapses the button again when focus
        /// leaves.
        /// </summary>
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            ButtonKommentSave.Visibility = Visibility.Visible;
        }

        private void UIElement_OnLostFocus(object sender, RoutedEventArgs e)
        {
            ButtonKommentSave.Visibility = Visibility.Collapsed;
        }
    }

    internal class myScroll : ScrollViewer
    {
        public myScroll()
        {
        }
    }
}
