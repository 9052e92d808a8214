/*
 * Code-behind for the list-reloaded view; the constructor only loads the layout defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Views.MenuItemViews
{
    /// <summary>
    /// Interaction logic for ListReloadedView.xaml
    /// </summary>
    public partial class ListReloadedView : UserControl
    {
        public ListReloadedView()
        {
            this.InitializeComponent();
        }
    }
}
