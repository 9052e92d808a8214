/*
 * Code-behind for the view shown for a found firewall item; the constructor only loads its XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Views.FirewallViews
{
    /// <summary>
    /// Interaction logic for FirewallItemFoundView.xaml
    /// </summary>
    public partial class FirewallItemFoundView : UserControl
    {
        public FirewallItemFoundView()
        {
            InitializeComponent();
        }
    }
}
