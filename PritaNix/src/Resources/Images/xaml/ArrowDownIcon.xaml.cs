using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für ArrowDownIcon.xaml
/// </summary>
public partial class ArrowDownIcon : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup and wires the named Path.
    /// </summary>
    public ArrowDownIcon()
    {
        InitializeComponent();
    }
}
