using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für RestoreDown.xaml
/// </summary>
public partial class RestoreDown : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public RestoreDown()
    {
        InitializeComponent();
    }
}
