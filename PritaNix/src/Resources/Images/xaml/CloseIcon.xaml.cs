using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für CloseIcon.xaml
/// </summary>
public partial class CloseIcon : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public CloseIcon()
    {
        InitializeComponent();
    }
}
