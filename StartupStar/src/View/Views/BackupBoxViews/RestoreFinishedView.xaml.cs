/*
 * Code-behind for the restore-finished view; the constructor only loads the layout and bindings
 * defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StartupStar.View.Views.BackupBoxViews
{
    /// <summary>
    /// Interaction logic for RestoreFinishedView.xaml
    /// </summary>
    public partial class RestoreFinishedView : UserControl
    {
        public RestoreFinishedView()
        {
            InitializeComponent();
        }
    }
}
