using System.Windows;

namespace PritaNix;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
