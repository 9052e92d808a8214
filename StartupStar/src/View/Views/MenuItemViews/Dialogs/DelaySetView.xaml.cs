using System.Windows.Controls;

namespace StartupStar.View.Views.MenuItemViews.Dialogs
{
    /// <summary>
    /// Asks for the delay in minutes.
    /// </summary>
    public partial class DelaySetView : UserControl
    {
        public DelaySetView()
        {
            InitializeComponent();
        }
    }
}
