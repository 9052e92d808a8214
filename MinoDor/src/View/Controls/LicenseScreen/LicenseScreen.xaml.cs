/*
 * Code-behind for a user control defined in XAML; it only loads that markup.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.LicenseScreen;

/// <summary>
///     Interaktionslogik für LicenseScreen.xaml
/// </summary>
public partial class LicenseScreen : UserControl
{
    public LicenseScreen()
    {
        InitializeComponent();
    }
}
