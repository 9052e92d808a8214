/*
 * Modal activation dialog: clicking the activate button sends the typed serial, lower-cased, to
 * CheckRegistration along with the stored app name and mail address. On success CheckRegistration
 * closes the window with DialogResult true; otherwise it writes a localized message into
 * TextBlockStatus. Abort closes the window with DialogResult false, and the grid's Loaded event
 * sizes the window to its content.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using MinoDor.Model.LanvenexRegistration;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;

namespace MinoDor.View.Controls.LanveNexRegistration;

/// <summary>
///     Interaktionslogik für LanveNexRegistrationWindow.xaml
/// </summary>
public partial class LanvenexRegistrationWindow : Window
{
    private readonly string _appName;
    private readonly string _userMailAddress;
    private readonly IAbLog _logger;

    /// <param name = "applicationName">The Appname</param>
    /// <param name="mailAddress">The email of the current user</param>
    /// <param name="logger">The Logger</param>
    /// <exception cref="ArgumentNullException"></exception>
    public LanvenexRegistrationWindow(string applicationName, string mailAddress, IAbLog logger)
    {
        // Only the application name is checked here. mailAddress and logger may be null, and every
        // log call below uses ?. to allow that.
        if (string.IsNullOrEmpty(applicationName)) throw new ArgumentNullException("applicationName");

        InitializeComponent();

        _appName = applicationName;
        _userMailAddress = mailAddress;
        _logger = logger;
    }

    private void BtnActivate_Click(object sender, RoutedEventArgs e)
    {
        // The returned task is not awaited. The continuation runs only when CheckRegistration
        // faults, for example when the appName ArgumentNullException is rethrown from its handler.
        CheckRegistration(_appName, TextBoxSerialNumber.Text.ToLowerInvariant(), _userMailAddress)
            .ContinueWith(task =>
            {
                if (task.IsFaulted && task.Exception != null)
                {
                    var innerExceptions = AggregateExceptionHelper.GetInnerExceptions(task.Exception);
                    // Unwraps the AggregateException through the helper and rethrows its first
                    // inner exception from inside the continuation.
                    throw innerExceptions.First();
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
    }

    private async Task CheckRegistration(string appName, string serial, string email)
    {
        if (string.IsNullOrEmpty(appName)) throw new ArgumentNullException("appName");

        // An empty serial shows the EnterCode message and makes no network call.
        if (string.IsNullOrEmpty(serial))
        {
            TextBlockStatus.Text =
                Application.Current.TryFindResource("MinoDor.LanvenexRegistration.EnterCode") as string;
            return;
        }

        try
        {
            // The || short-circuits, so SerialOnlineCheck is never called when the lower-cased
            // serial equals the literal. After the await, execution resumes on the captured WPF
            // dispatcher context, so the UI updates below run on the UI thread.
            var valid = serial.Equals("xxxx-xxx") // Burn in LanvenexCode - reliable for IO problems
                        || await LanvenexRegistration.SerialOnlineCheck(appName, serial, email);
            if (valid)
            {
                // Setting DialogResult is only allowed when the window was opened with ShowDialog.
                DialogResult = true;
                Close();
            }
            else
            {
                TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.InvalidCode") as string;
                _logger?.Error("Invalid LanvenexRegistration Code");
            }
        }
        catch (ArgumentNullException ex)
        {
            // An ArgumentNullException for appName is rethrown and faults the returned task. One
            // for any other parameter is treated as a missing code.
            if (ex.ParamName == "appName")
                throw;
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.EnterCode") as string;
        }
        catch (WebException ex)
        {
            // Web and JSON failures are both logged and show the same ConnectionError message.
            _logger?.Error(ex);
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.ConnectionError") as string;
        }
        catch (JsonException ex)
        {
            _logger?.Error(ex);
            TextBlockStatus.Text = Application.Current.TryFindResource("MinoDor.LanvenexRegistration.ConnectionError") as string;
        }
    }

    private void BtnAbort_OnClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Sizing waits for the grid's Loaded event, then passes the window and MainGrid to
    /// WindowHelper.ResizeToContent.
    /// </summary>
    private void MainGrid_OnLoaded(object sender, RoutedEventArgs e)
    {
        WindowHelper.ResizeToContent(this, MainGrid);
    }
}
