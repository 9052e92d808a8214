/*
 * Code-behind for the version information settings control; it only loads the control's XAML.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings;

/// <summary>
///     Interaktionslogik für VersionInformationsSettingsUserControl.xaml
/// </summary>
public partial class VersionInformationSettingsControl : UserControl
{
    public VersionInformationSettingsControl()
    {
        InitializeComponent();
    }
}
