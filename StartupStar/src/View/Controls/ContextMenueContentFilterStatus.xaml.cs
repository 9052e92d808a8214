/*
 * Code-behind whose constructor only loads the control's XAML.
 */
using StartupStar.Controller;
using StartupStar.ViewModel.ViewModels;
using System.Windows.Controls;

namespace StartupStar.View.Controls
{
    /// <summary>
    /// Interaction logic for ContextMenueContentFilterStatus.xaml
    /// </summary>
    public partial class ContextMenueContentFilterStatus : UserControl
    {

        public ContextMenueContentFilterStatus()
        {
            InitializeComponent();
        }
    }
}
