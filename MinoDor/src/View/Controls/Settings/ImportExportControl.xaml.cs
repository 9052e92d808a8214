/*
 * Code-behind for the import and export settings control; it only loads the control's XAML.
 */
using System.Windows.Controls;

namespace MinoDor.View.Controls.Settings;

/// <summary>
///     Interaktionslogik für ImportExportConfigUserControl.xaml
/// </summary>
public partial class ImportExportControl : UserControl
{
    public ImportExportControl()
    {
        InitializeComponent();
    }
}
