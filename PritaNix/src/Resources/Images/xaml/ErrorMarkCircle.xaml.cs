/*
 * Code-behind for the error mark circle icon; it only loads its markup.
 */
using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für ErrorMarkCircle.xaml
/// </summary>
public partial class ErrorMarkCircle : UserControl
{
    public ErrorMarkCircle()
    {
        InitializeComponent();
    }
}
