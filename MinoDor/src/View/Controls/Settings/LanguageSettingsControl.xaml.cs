/*
 * Code-behind for the language settings control; it only loads the control's XAML.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings;

/// <summary>
///     Interaktionslogik für LanguageSettingsUserControl.xaml
/// </summary>
public partial class LanguageSettingsControl : UserControl
{
    public LanguageSettingsControl()
    {
        InitializeComponent();
    }
}
