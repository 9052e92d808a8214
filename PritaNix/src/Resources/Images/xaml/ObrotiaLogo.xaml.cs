using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für ObrotiaLogo.xaml
/// </summary>
public partial class ObrotiaLogo : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public ObrotiaLogo()
    {
        InitializeComponent();
    }
}
