/*
 * Check mark icon whose Bold dependency property selects a StrokeThickness of 40 or 20.
 */
using System.Windows;
using System.Windows.Controls;

namespace PritaNix.Resources.Images.xaml;

/// <summary>
///     Interaction logic for CheckMark.xaml
/// </summary>
public partial class CheckMark : UserControl
{
    public static readonly DependencyProperty BoldProperty = DependencyProperty.Register(
        nameof(Bold), typeof(bool),
        typeof(CheckMark), new PropertyMetadata(false)
    );

    public CheckMark()
    {
        InitializeComponent();
    }

    public bool Bold
    {
        get => (bool)GetValue(BoldProperty);
        set => SetValue(BoldProperty, value);
    }

    /// <summary>
    /// Computed on each read with no change notice of its own.
    /// </summary>
    public double StrokeThickness => Bold
        ? 40
        : 20;
}
