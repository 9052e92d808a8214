/*
 * Window that hosts the license screen. The constructor builds a LicenseScreenViewModel from the
 * parameter, logger and first-time-discount flag, closes the window when the view model raises
 * OnClose, and binds the view model as DataContext. Once the LicenseScreen element has loaded, the
 * window is sized to it and a shown event is sent to telemetry.
 */
using System;
using System.Windows;
using MinoDor.Model.LicenseScreen;
using MinoDor.ViewModel.ViewModels;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using AbTelemetry;

namespace MinoDor.View.Controls.LicenseScreen;

/// <summary>
///     Interaktionslogik für LicenseWindow.xaml
/// </summary>
public partial class LicenseScreenWindow : Window
{
    private readonly LicenseScreenViewModel _licenseScreenViewModel;

    public LicenseScreenWindow(LicenseScreenParameter parameter, bool firstTimeDiscount = false, IAbLog log = null)
    {
        // Both dimensions start at int.MaxValue. They are set before InitializeComponent, so any
        // size given in the XAML replaces them.
        Width = int.MaxValue;
        Height = int.MaxValue;

        _licenseScreenViewModel = new LicenseScreenViewModel(parameter, log, firstTimeDiscount);
        _licenseScreenViewModel.OnClose += ViewModelOnClose;

        InitializeComponent();
        DataContext = _licenseScreenViewModel;

        // Only CenterScreen is copied from the parameter. A null parameter or any other value
        // keeps the window's own startup location.
        if (parameter?.WindowStartupLocation == WindowStartupLocation.CenterScreen)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    private void ViewModelOnClose(object sender, EventArgs e)
    {
        Close();
    }

    private void LicenseScreen_OnLoaded(object sender, RoutedEventArgs e)
    {
        WindowHelper.ResizeToContent(this, LicenseScreen);
        // The event action depends on the view model's FirstTimeDiscount flag.
        AbTelemetryFacade.AddLocalEventTelemetry("limitation_screens", _licenseScreenViewModel.FirstTimeDiscount ? "license_firsttime_shown" : "license_shown", true);
    }
}
