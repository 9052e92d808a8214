/*
 * Notification content control that hands itself out through ICustomNotification and raises Close
 * when its button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AbNotification.Interface;

namespace MinoDor.View.Controls.LicenseNotification;

/// <summary>
///     Interaktionslogik für LicenseNotificationView.xaml
/// </summary>
public partial class LicenseNotificationView : UserControl, ICustomNotification
{
    public UserControl UserControl => this;

    public event EventHandler Close;

    public LicenseNotificationView()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // Invoke is called without a null check, so the notification host must subscribe to Close
        // before the button can be clicked.
        Close.Invoke(sender, e);
    }
}
