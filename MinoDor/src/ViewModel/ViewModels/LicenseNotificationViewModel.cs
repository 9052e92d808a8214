/*
 * Notification view model for license reminders. It reads the remaining days from
 * LicenseScreenParameter, picks a button style and a localized remaining-days text from that
 * count, and exposes a buy command. Buying logs a click event, then opens the override link or the
 * license offer URL for a running or an expired license.
 */
using System.Windows;
using System.Windows.Input;
using AbNotification.ViewModel.ViewModels;
using AbCommons.Commands;
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using MinoDor.Helper;
using MinoDor.Model.LicenseScreen;
using MinoDor.Model.Pricing.Remote.Enums;
using AbTelemetry;

namespace MinoDor.ViewModel.ViewModels;

public class LicenseNotificationViewModel : NotificationViewModel
{
    private readonly LicenseScreenParameter _parameter;

    public int DaysLeft => _parameter.DaysLeft;
    /// <summary>
    /// Zero days selects the expired style; any other value, including a negative one, selects the
    /// normal style.
    /// </summary>
    public Style ButtonStyle => Application.Current.TryFindResource(DaysLeft == 0 ? "LicenseScreenExpiredButtonNotificationStyle" : "LicenseScreenButtonNotificationStyle") as Style;
    public ICommand BuyCommand { get; set; }

    public LicenseNotificationViewModel(LicenseScreenParameter parameter)
    {
        _parameter = parameter;

        Title = _parameter.AppInformation.Title;
        IsCloseButtonVisible = true;

        BuyCommand = new RelayCommand(OnBuy);
    }

    public string DaysLeftText
    {
        get
        {
            // 0 gives NoRemainingDays, 1 gives RemainingDay, and anything else (2, or negative)
            // gives RemainingDays. The count is inserted into that resource, which must exist as a
            // string because string.Format throws on a null format.
            var translationKey = DaysLeft == 0
                ? "MinoDor.LicenseScreen.NoRemainingDays"
                : DaysLeft == 1
                    ? "MinoDor.LicenseScreen.RemainingDay"
                    : "MinoDor.LicenseScreen.RemainingDays";
            var daysRemaining = string.Format(Application.Current.TryFindResource(translationKey) as string,
                DaysLeft);
            return daysRemaining;
        }
    }

    private void OnBuy(object obj)
    {
        AbTelemetryFacade.AddLocalEventTelemetry("limitation_screens", "license_clicked", false);

        // An override link wins. Otherwise DaysLeft above 0 selects LicenseWithin, and 0 or less
        // selects LicenseExpired, with the actual count passed along. Unlike the buy screens,
        // nothing is closed afterwards.
        if (!string.IsNullOrEmpty(_parameter.OverrideWebsiteLink))
        {
            InternetHelper.OpenUrl(_parameter.OverrideWebsiteLink);
        }
        else
        {
            // The licence offer, as on the licence screen.
            var url = DiscountAndUrlHelper.GetOfferUrl(_parameter.AppInformation,
                DaysLeft > 0 ? Dialog.LicenseWithin : Dialog.LicenseExpired, DaysLeft);
            if (!string.IsNullOrEmpty(url))
            {
                InternetHelper.OpenUrl(url);
            }
        }
    }
}
