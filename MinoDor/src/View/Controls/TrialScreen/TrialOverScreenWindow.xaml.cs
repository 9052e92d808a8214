using System;
using System.Windows;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using AbTelemetry;
using MinoDor.Model.TrialScreen;
using MinoDor.ViewModel.ViewModels;

namespace MinoDor.View.Controls.TrialScreen;

/// <summary>
/// Shown when the trial is over; firstTimeDiscount offers the first-time price.
/// </summary>
public partial class TrialOverScreenWindow : Window
{
    private readonly TrialOverScreenViewModel _viewModel;

    /// <summary>
    /// Unlike the license and tip windows, no size or startup location is set here. Sizing happens
    /// only in the Loaded handler.
    /// </summary>
    public TrialOverScreenWindow(TrialScreenParameter parameter, bool firstTimeDiscount, IAbLog log = null)
    {
        _viewModel = new TrialOverScreenViewModel(parameter, log, firstTimeDiscount);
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
