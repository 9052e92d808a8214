using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für LoadingIcon.xaml
/// </summary>
public partial class LoadingIcon : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public LoadingIcon()
    {
        InitializeComponent();
    }
}
