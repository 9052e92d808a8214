/*
 * Window that hosts the tip screen. It builds a TipScreenViewModel and closes when the view model
 * raises OnClose. On load it sizes itself to the TipScreen element and logs a tip_shown telemetry
 * event.
 */
using MinoDor.Model.TipScreen;
using MinoDor.ViewModel.ViewModels;
using AbTelemetry;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using System;
using System.Windows;

namespace MinoDor.View.Controls.TipScreen;

/// <summary>
///     Interaktionslogik für TipScreenWindow.xaml
/// </summary>
public partial class TipScreenWindow : Window
{
    private readonly TipScreenViewModel _tipScreenViewModel;

    public TipScreenWindow(TipScreenParameter parameter, IAbLog log = null)
    {
        // Both dimensions start at int.MaxValue before InitializeComponent, the same way as in the
        // license window.
        Width = int.MaxValue;
        Height = int.MaxValue;

        _tipScreenViewModel = new TipScreenViewModel(parameter, log);
        _tipScreenViewModel.OnClose += ViewModelOnClose;

        InitializeComponent();
        // The view model is bound to the TipScreen child only, not to the window itself.
        TipScreen.DataContext = _tipScreenViewModel;

        if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    private void ViewModelOnClose(object sender, EventArgs e)
    {
        Close();
    }

    private void TipScreen_OnLoaded(object sender, RoutedEventArgs e)
    {
        WindowHelper.ResizeToContent(this, TipScreen);
        AbTelemetryFacade.AddLocalEventTelemetry("limitation_screens", "tip_shown", true);
    }
}
