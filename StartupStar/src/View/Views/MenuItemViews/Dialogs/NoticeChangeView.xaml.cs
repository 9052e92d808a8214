using System.Windows.Controls;

namespace StartupStar.View.Views.MenuItemViews.Dialogs
{
    /// <summary>
    /// The comment of an entry, shown by AbMessageBox.
    /// </summary>
    public partial class NoticeChangeView : UserControl
    {
        public NoticeChangeView()
        {
            InitializeComponent();
        }
    }
}
