using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
/// Interaktionslogik für Maximize.xaml
/// </summary>
public partial class Maximize : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public Maximize()
    {
        InitializeComponent();
    }
}
