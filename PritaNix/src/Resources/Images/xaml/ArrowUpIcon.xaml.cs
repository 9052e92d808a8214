using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für ArrowUpIcon.xaml
/// </summary>
public partial class ArrowUpIcon : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup and wires the named Path.
    /// </summary>
    public ArrowUpIcon()
    {
        InitializeComponent();
    }
}
