using MinoDor.Views.HelperViews.StartView;
using StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall;
using System.Windows;
using System.Windows.Controls;

namespace StartupStar.View.Views.FirewallViews
{
    public partial class FirewalItemFoundView : UserControl
    {
        /// <summary>
        /// Has no code-behind logic beyond loading its markup.
        /// </summary>
        public FirewalItemFoundView()
        {
            InitializeComponent();
        }
    }

}
