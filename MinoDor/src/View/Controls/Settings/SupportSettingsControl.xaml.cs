/*
 * Code-behind for the support settings control; it only loads the control's XAML.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings;

/// <summary>
///     Interaktionslogik für SupportUpdateSettingsUserControl.xaml
/// </summary>
public partial class SupportSettingsControl : UserControl
{
    public SupportSettingsControl()
    {
        InitializeComponent();
    }
}
