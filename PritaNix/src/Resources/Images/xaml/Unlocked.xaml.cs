using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
/// Interaktionslogik für Unlocked.xaml
/// </summary>
public partial class unlocked : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public unlocked()
    {
        InitializeComponent();
    }
}
