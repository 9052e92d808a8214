/*
 * Code-behind for the view shown for a blocked firewall item; the constructor only loads its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Views.FirewallViews
{
    /// <summary>
    /// Interaction logic for FirewallItemBlockedView.xaml
    /// </summary>
    public partial class FirewalItemBlockedView : UserControl
    {
        public FirewalItemBlockedView()
        {
            InitializeComponent();
        }
    }
}
