using System.Windows.Controls;

namespace StartupStar.View.Views.MenuItemViews.Dialogs
{
    /// <summary>
    /// Asks whether the entry is really to be deleted.
    /// </summary>
    public partial class RealyDelete : UserControl
    {
        public RealyDelete()
        {
            InitializeComponent();
        }
    }
}
