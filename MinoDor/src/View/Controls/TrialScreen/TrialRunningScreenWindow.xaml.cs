using System;
using System.Windows;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using AbTelemetry;
using MinoDor.Model.TrialScreen;
using MinoDor.ViewModel.ViewModels;

namespace MinoDor.View.Controls.TrialScreen;

/// <summary>
/// Shown while the trial runs, with the days left.
/// </summary>
public partial class TrialRunningScreenWindow : Window
{
    private readonly TrialRunningScreenViewModel _viewModel;

    /// <summary>
    /// Sets no size or startup location. The Loaded handler fits the window to the TrialScreen
    /// control.
    /// </summary>
    public TrialRunningScreenWindow(TrialScreenParameter parameter, IAbLog log = null)
    {
        _viewModel = new TrialRunningScreenViewModel(parameter, log);
        _viewModel.OnClose += ViewModelOnClose;
        InitializeComponent();
        DataContext = _viewModel;
    }

    private void ViewModelOnClose(object sender, EventArgs e)
    {
        Close();
    }

    private void TrialScreen_OnLoaded(object sender, RoutedEventArgs e)
    {
        WindowHelper.ResizeToContent(this, TrialScreen);
        // The event action comes from the view model rather than being fixed in the window.
        AbTelemetryFacade.AddLocalEventTelemetry("limitation_screens", _viewModel.TelemetryShownEventAction, true);
    }
}
