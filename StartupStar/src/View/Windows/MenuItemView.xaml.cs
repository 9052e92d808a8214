/*
 * Code-behind for a `MenuItem` subclass whose constructor only loads its XAML.
 */
using StartupStar.Controller;
using StartupStar.ViewModel.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace StartupStar.View.Windows
{
    /// <summary>
    /// Interaktionslogik für MenuItemView.xaml
    /// </summary>
    public partial class MenuItemView : MenuItem
    {      

        public MenuItemView()
        {
            InitializeComponent();
        }
    }
}
