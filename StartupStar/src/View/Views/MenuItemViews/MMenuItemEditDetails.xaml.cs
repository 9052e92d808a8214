/*
 * Code-behind for a details-editing user control; the constructor only builds the XAML content,
 * with no handlers or view-model wiring.
 */
using System.Windows.Controls;
using AbCommons.Commands;
using StartupStar.ViewModel.ViewModels;
using log4net;
using MinoDor;
using StartupStar.View.Controls.General;
using LordaNia;

namespace StartupStar.View.Views.MenuItemViews
{
    public partial class MMenuItemEditDetails : UserControl
    {
		public MMenuItemEditDetails()
        {
            InitializeComponent();
		}
    }
}
