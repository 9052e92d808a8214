/*
 * Code-behind for the update settings control; it only loads the control's XAML.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings;

/// <summary>
///     Interaktionslogik für UpdateSettingsUserControl.xaml
/// </summary>
public partial class UpdateSettingsControl : UserControl
{
    public UpdateSettingsControl()
    {
        InitializeComponent();
    }
}
