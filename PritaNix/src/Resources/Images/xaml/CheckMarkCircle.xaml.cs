/*
 * Code-behind for the check mark circle icon; it only loads its markup.
 */
using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für CheckMarkCircle.xaml
/// </summary>
public partial class CheckMarkCircle : UserControl
{
    public CheckMarkCircle()
    {
        InitializeComponent();
    }
}
