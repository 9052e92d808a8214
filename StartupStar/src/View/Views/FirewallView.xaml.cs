/*
 * Code-behind for the firewall view; its constructor only loads the layout defined in markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Views
{
    /// <summary>
    /// Interaction logic for FirewallView.xaml
    /// </summary>
    public partial class FirewallView : UserControl
    {
        public FirewallView()
        {
            InitializeComponent();
        }
    }
}
