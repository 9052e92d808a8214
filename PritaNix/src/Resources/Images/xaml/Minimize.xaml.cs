using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
/// Interaktionslogik für Minimize.xaml
/// </summary>
public partial class Minimize : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public Minimize()
    {
        InitializeComponent();
    }
}
