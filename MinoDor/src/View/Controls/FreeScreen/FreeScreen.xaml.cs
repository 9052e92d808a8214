using System.Windows.Controls;

namespace MinoDor.View.Controls.FreeScreen;

/// <summary>
/// The offer that the tip, trial and free screens show, on a BuyScreenBaseViewModel.
/// </summary>
public partial class FreeScreen : UserControl
{
    public FreeScreen()
    {
        InitializeComponent();
    }
}
