using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für InfoCircle.xaml
/// </summary>
public partial class InfoCircle : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public InfoCircle()
    {
        InitializeComponent();
    }
}
