/*
 * Code-behind for the exclamation mark circle icon; it only loads its markup.
 */
using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für ExclaminationMarkCircle.xaml
/// </summary>
public partial class ExclaminationMarkCircle : UserControl
{
    public ExclaminationMarkCircle()
    {
        InitializeComponent();
    }
}
