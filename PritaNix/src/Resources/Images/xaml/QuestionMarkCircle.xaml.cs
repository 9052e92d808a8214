/*
 * Code-behind for the question mark circle icon; it only loads its markup.
 */
using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaktionslogik für QuestionMarkCircle.xaml
/// </summary>
public partial class QuestionMarkCircle : UserControl
{
    public QuestionMarkCircle()
    {
        InitializeComponent();
    }
}
