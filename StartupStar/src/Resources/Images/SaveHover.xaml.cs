using System.Windows.Controls;

namespace StartupStar.Resources.Images
{
    /// <summary>
    /// Icon drawn in XAML.
    /// </summary>
    public partial class SaveHover : UserControl
    {
        public SaveHover()
        {
            InitializeComponent();
        }
    }
}
