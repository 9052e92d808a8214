/*
 * Code-behind for the backup center view; the constructor loads the XAML layout, and the click and
 * checked handlers named in that markup hold no logic here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using StartupStar.ViewModel.ViewModels;

namespace StartupStar.View.Views
{
    /// <summary>
    /// Interaction logic for BackupCenterView.xaml
    /// </summary>
    public partial class BackupCenter : UserControl
    {
        public BackupCenter()
        {
            InitializeComponent();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
