using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
/// Interaction logic for GearImage.xaml
/// </summary>
public partial class GearImage : UserControl
{
    /// <summary>
    /// InitializeComponent loads the markup; without it nothing is drawn.
    /// </summary>
    public GearImage()
    {
        InitializeComponent();
    }

}
