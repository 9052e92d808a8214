/*
 * Shared base for purchase screens. It turns a FeatureScreenParameter into bindable logo and
 * feature icons, translated feature texts and a decline caption, and fetches prices during
 * construction. Prices come either from the parameter's OverridePrice or from two background
 * requests, whose results set DefaultPrice and CurrentPrice and refresh IsPriceOffer and Discount.
 * Buy logs a click event, opens an override link or an offer URL for the screen's dialog type, and
 * closes the screen. Derived classes supply the telemetry actions and may add a label.
 */
using System.Threading.Tasks;
using System.Windows;
using AbCommons.Commands;
using AbCommons.Helper;
using MinoDor.Helper;
using AbLog.Commons.Interfaces;
using MinoDor.Model;
using MinoDor.Model.Pricing.Remote.Enums;
using AbTelemetry;

namespace MinoDor.ViewModel.ViewModels;

public abstract class BuyScreenBaseViewModel : PriceInformationBaseViewModel
{
    private readonly FeatureScreenParameter _baseParameter;

    protected const string _fallbackFeatureIconKey = "FallbackFeatureIcon";
    protected const string _fallbackLogoIconKey = "FallbackLogoIcon";

    /// <summary>
    /// Dialog type passed to the offer price and offer URL lookups; the derived class fixes it
    /// through the constructor.
    /// </summary>
    protected readonly Dialog _trialDialogType;

    public abstract string TelemetryClickEventAction { get; }
    public abstract string TelemetryShownEventAction { get; }

    #region Properties

    /// <summary>
    /// Uses TryFindResource, which returns null instead of throwing when the key is not found.
    /// </summary>
    public object LogoIcon => Application.Current.TryFindResource(_baseParameter.LogoIconKey ?? string.Empty);

    /// <summary>
    /// Feature icons use FindResource, which throws when the key is missing. A null key falls back
    /// to FallbackFeatureIcon, so that resource must exist.
    /// </summary>
    public object Feature1Icon =>
        Application.Current.FindResource(_baseParameter.Feature1IconKey ?? _fallbackFeatureIconKey);

    public object Feature2Icon =>
        Application.Current.FindResource(_baseParameter.Feature2IconKey ?? _fallbackFeatureIconKey);

    public object Feature3Icon =>
        Application.Current.FindResource(_baseParameter.Feature3IconKey ?? _fallbackFeatureIconKey);

    public object Feature4Icon =>
        Application.Current.FindResource(_baseParameter.Feature4IconKey ?? _fallbackFeatureIconKey);

    public string Feature1 => Language.GetTranslation(_baseParameter.Feature1Key);
    public string Feature2 => Language.GetTranslation(_baseParameter.Feature2Key);
    public string Feature3 => Language.GetTranslation(_baseParameter.Feature3Key);
    public string Feature4 => Language.GetTranslation(_baseParameter.Feature4Key);

    public string Feature1Description => Language.GetTranslation(_baseParameter.Feature1DescriptionKey);
    public string Feature2Description => Language.GetTranslation(_baseParameter.Feature2DescriptionKey);
    public string Feature3Description => Language.GetTranslation(_baseParameter.Feature3DescriptionKey);
    public string Feature4Description => Language.GetTranslation(_baseParameter.Feature4DescriptionKey);

    public string NoThanksText
    {
        get
        {
            // When the optional caption translates to blank, NotBuy1 and NotBuy2 are joined with "
            // - ". For example, "X" and "Y" give "X - Y", and a blank NotBuy2 leaves just "X".
            var captionText = Language.GetTranslation(_baseParameter.OptionalNoThanksCaptionKey);
            if (string.IsNullOrWhiteSpace(captionText))
            {
                captionText = Language.GetTranslation("MinoDor.TrialRunningScreen.NotBuy1");
                var captionText2 = Language.GetTranslation("MinoDor.TrialRunningScreen.NotBuy2");
                if (!string.IsNullOrWhiteSpace(captionText2))
                {
                    captionText = $"{captionText} - {captionText2}";
                }
            }
            return captionText;
        }
    }

    /// <summary>
    /// Zero until an offer price response arrives, and stays zero if that request fails.
    /// </summary>
    public int Discount => _offerPriceInformationResponse?.Discount ?? 0;

    public object FallbackFeature1Icon => Application.Current.TryFindResource("FreeSupportFeatureIcon");
    public object FallbackFeature2Icon => Application.Current.TryFindResource("NoTimeLimitFeatureIcon");
    public object FallbackFeature3Icon => Application.Current.TryFindResource("NoFeatureLimitFeatureIcon");

    /// <summary>
    /// Null by default; Buy passes it as the label of the click telemetry event.
    /// </summary>
    public virtual string TelemetryEventLabel => null;

    #endregion

    protected BuyScreenBaseViewModel(IAbLog log,
        FeatureScreenParameter parameter, Dialog trialDialogType) : base(log, parameter)
    {
        _trialDialogType = trialDialogType;

        _baseParameter = parameter;

        // _baseParameter is assigned first because this call reads it. As a virtual call from the
        // constructor, it runs before any derived constructor body.
        RetrievePriceInformation();
    }

    protected override void Buy(object obj)
    {
        AbTelemetryFacade.AddLocalEventTelemetry("limitation_screens", TelemetryClickEventAction, TelemetryEventLabel);
        // A non-empty OverrideWebsiteLink takes precedence over the offer URL.
        if (!string.IsNullOrEmpty(_baseParameter.OverrideWebsiteLink))
        {
            InternetHelper.OpenUrl(_baseParameter.OverrideWebsiteLink);
        }
        else
        {
            // daysLeft is passed as -1 for these screens. An empty URL opens nothing, but the
            // screen still closes.
            var url = DiscountAndUrlHelper.GetOfferUrl(_baseParameter.AppInformation,
                _trialDialogType, daysLeft: -1);
            if (!string.IsNullOrEmpty(url))
            {
                InternetHelper.OpenUrl(url);
            }
        }

        // Close runs on every path, including when no URL was opened.
        Close();
    }

    protected override void RetrievePriceInformation()
    {
        // A positive OverridePrice is used as-is and no request is made. Zero or negative values
        // fall through to the remote lookup.
        if (_baseParameter.OverridePrice > 0)
        {
            CurrentPrice = _baseParameter.OverridePrice;
        }
        else
        {
            // Runs off the UI thread and is not awaited, so prices arrive after construction and
            // are announced by the property-changed calls at the end.
            Task.Run(async () =>
            {
                try
                {
                    // Each request has its own try, so a failed offer lookup does not stop the
                    // default lookup, and the reverse.
                    _offerPriceInformationResponse =
                        await DiscountAndUrlHelper.GetOfferPriceInformationAsync(_baseParameter.AppInformation, _trialDialogType);
                }
                catch (System.Exception exception)
                {
                    _log?.Error($"Error while retrieving current price", exception);
                }
                try
                {
                    _priceInformationResponse =
                        await DiscountAndUrlHelper.GetPriceInformationAsync(_baseParameter.AppInformation);
                }
                catch (System.Exception exception)
                {
                    _log?.Error($"Error while retrieving default price", exception);
                }

                // Both prices use the yearly subscription entry. Example: the offer request fails
                // and the default succeeds, so DefaultPrice is set, CurrentPrice copies it, and
                // Discount stays 0. If both fail, CurrentPrice takes whatever DefaultPrice already
                // holds.
                if (_priceInformationResponse != null)
                {
                    DefaultPrice = GetPriceForLicenseType(_priceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                }
                if (_offerPriceInformationResponse != null)
                {
                    CurrentPrice = GetPriceForLicenseType(_offerPriceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                }
                else
                {
                    CurrentPrice = DefaultPrice;
                }
                // IsPriceOffer and Discount are raised explicitly once both prices have been set.
                InvokePropertyChanged(nameof(IsPriceOffer));
                InvokePropertyChanged(nameof(Discount));
            });
        }
    }

    /// <summary>
    /// Raises change notifications for the eight translated feature texts so bindings re-read them
    /// in the new language. Icons and NoThanksText are not refreshed here.
    /// </summary>
    protected override void LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
    {
        InvokePropertyChanged(nameof(Feature1));
        InvokePropertyChanged(nameof(Feature1Description));
        InvokePropertyChanged(nameof(Feature2));
        InvokePropertyChanged(nameof(Feature2Description));
        InvokePropertyChanged(nameof(Feature3));
        InvokePropertyChanged(nameof(Feature3Description));
        InvokePropertyChanged(nameof(Feature4));
        InvokePropertyChanged(nameof(Feature4Description));
    }

    /// <summary>
    /// Uses the app title, or AppName when the title is null or whitespace.
    /// </summary>
    protected string GetAppTitleOrName()
    {
        var title = _baseParameter.AppInformation.Title;
        if (string.IsNullOrWhiteSpace(title)) title = _baseParameter.AppInformation.AppName;
        return title;
    }
}
