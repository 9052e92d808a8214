/*
 * Drives the license-expiry screen. Its title, day-count text and button style depend on whether
 * DaysLeft is zero. The three paragraph texts depend on prices and a discount that a background
 * lookup fills in after construction. Buy records a telemetry event, opens either the override
 * link or an offer URL, and then raises the close event. The parameter object is also passed to
 * the base class as its price information, so the same AppInformation and Language feed both
 * layers.
 */
using MinoDor.Helper;
using MinoDor.Model.LicenseScreen;
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.Pricing.Remote.Models;
using LordaNia.Model;
using AbLog.Commons.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace MinoDor.ViewModel.ViewModels
{
    public class LicenseScreenViewModel : PriceInformationBaseViewModel
    {
        private readonly LicenseScreenParameter _parameter;

        public int DaysLeft => _parameter.DaysLeft;

        /// <summary>
        /// Only exactly zero selects the expired title. Every other value, including a negative
        /// one, selects the expires-soon title.
        /// </summary>
        public string Title => Language.GetTranslation(_parameter.DaysLeft == 0 ? "MinoDor.LicenseScreen.LicenseExpired" : "MinoDor.LicenseScreen.LicenseExpiresSoon");

        public string DaysLeftText
        {
            get
            {
                string textKey;
                // Picks the key by count: 0 gives the no-days text, 1 gives the singular text, and
                // anything else (2, 30, or a negative value) gives the plural text. With DaysLeft
                // 5, the plural translation is formatted with 5 in its {0} slot.
                switch (DaysLeft)
                {
                    case 0:
                        textKey = "MinoDor.LicenseScreen.NoRemainingDays";
                        break;

                    case 1:
                        textKey = "MinoDor.LicenseScreen.RemainingDay";
                        break;

                    default:
                        textKey = "MinoDor.LicenseScreen.RemainingDays";
                        break;
                }

                string text = string.Format(Language.GetTranslation(textKey), DaysLeft);

                return text;
            }
        }

        public string Paragraph1Part1Text
        {
            get
            {
                string text = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part1");

                // The app name is substituted only when both the translation and the app title are
                // non-empty. Otherwise the fallback key is returned untranslated into any
                // template.
                if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(_parameter?.AppInformation?.Title))
                {
                    string appName = _parameter.AppInformation.Title;

                    // A Year of 0 or less leaves the name as the bare title. A positive Year is
                    // appended after a space.
                    if (_parameter.AppInformation.Year > 0)
                    {
                        appName = _parameter.AppInformation.Title + " " + _parameter.AppInformation.Year.ToString();
                    }

                    text = string.Format(text, appName);

                    return text;
                }
                else
                {
                    text = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part1Fallback");

                    return text;
                }
            }
        }

        public string Paragraph1Part2Text
        {
            get
            {
                string text = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part2");

                // Discount stays 0 until an offer response arrives. Before that, or when no offer
                // was fetched, this returns the fallback text.
                if (!string.IsNullOrEmpty(text) && Discount > 0)
                {
                    text = string.Format(text, Discount);

                    return text;
                }
                else
                    return Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part2Fallback");
            }
        }

        public string Paragraph1Part3Text
        {
            get
            {
                string text = Language.GetTranslation("MinoDor.FirstTimeDiscount.Paragraph1Part3");

                // Unlike the other paragraphs, there is no fallback here: null is returned while
                // CurrentPrice is 0 or less. That is the case right after construction, until a
                // price is set.
                if (!string.IsNullOrEmpty(text) && CurrentPrice > 0.0)
                {
                    // The price is rendered with the "C" currency format in the base class's
                    // _cultureInfo.
                    text = string.Format(text, CurrentPrice.ToString("C", _cultureInfo));

                    return text;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// TryFindResource returns null when the key is not found in application resources, and the
        /// "as" cast yields null for a resource that is not a Style.
        /// </summary>
        public Style ButtonStyle => Application.Current.TryFindResource(DaysLeft == 0 ? "LicenseScreenExpiredButtonStyle" : "LicenseScreenButtonStyle") as Style;

        public int Discount => _offerPriceInformationResponse?.Discount ?? 0;



        /// <summary>
        /// Set once in the constructor. When the license has already expired, it switches both the
        /// offer dialog and the telemetry action to the special-offer variants.
        /// </summary>
        public bool FirstTimeDiscount { get; }



        public LicenseScreenViewModel(LicenseScreenParameter parameter, IAbLog log = null, bool firstTimeDiscount = false) : base(log, parameter)
        {
            _parameter = parameter;
            FirstTimeDiscount = firstTimeDiscount;
            // Must follow the _parameter assignment, because RetrievePriceInformation reads
            // _parameter immediately.
            RetrievePriceInformation();
        }

        protected override void Buy(object obj)
        {
            AbTelemetry.AbTelemetryFacade.AddLocalEventTelemetry("limitation_screens", FirstTimeDiscount ? "license_firsttime_clicked" : "license_clicked", false);

            // A non-empty override link takes precedence, and no offer URL is computed.
            if (!string.IsNullOrEmpty(_parameter.OverrideWebsiteLink))
            {
                AbCommons.Helper.InternetHelper.OpenUrl(_parameter.OverrideWebsiteLink);
            }
            else
            {
                // The dialog is chosen in the same way as in RetrievePriceInformation. DaysLeft >
                // 0 gives LicenseWithin. Otherwise FirstTimeDiscount gives
                // LicenseExpiredSpecialOffer, and without it the result is LicenseExpired.
                string url = DiscountAndUrlHelper.GetOfferUrl(_parameter.AppInformation, DaysLeft > 0 ? Dialog.LicenseWithin : (FirstTimeDiscount ? Dialog.LicenseExpiredSpecialOffer : Dialog.LicenseExpired), DaysLeft);

                // An empty URL opens nothing, but the screen is still closed below.
                if (!string.IsNullOrEmpty(url))
                {
                    AbCommons.Helper.InternetHelper.OpenUrl(url);
                }
            }

            // Reached on every path, so clicking buy always raises OnClose.
            Close();
        }

        /// <summary>
        /// Only the translated texts are refreshed. DaysLeft, Discount and ButtonStyle do not
        /// depend on the language.
        /// </summary>
        protected override void LanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(DaysLeftText));
            InvokePropertyChanged(nameof(Title));
            InvokePropertyChanged(nameof(Paragraph1Part1Text));
            InvokePropertyChanged(nameof(Paragraph1Part2Text));
            InvokePropertyChanged(nameof(Paragraph1Part3Text));
        }

        protected override void RetrievePriceInformation()
        {
            // A positive override price skips both remote requests. DefaultPrice stays 0, so
            // IsPriceOffer remains false.
            if (_parameter.OverridePrice > 0.0)
            {
                CurrentPrice = _parameter.OverridePrice;
            }
            else
            {
                // Runs on the thread pool, so the constructor returns before any price is known.
                // The property notifications below are raised from that thread.
                Task.Run(async () =>
                {
                    // The two requests have separate try blocks. A failed default-price lookup is
                    // logged, leaves _priceInformationResponse null, and that in turn makes the
                    // offer step below skip.
                    try
                    {
                        _priceInformationResponse = await DiscountAndUrlHelper.GetPriceInformationAsync(_parameter.AppInformation);
                    }
                    catch (Exception ex)
                    {
                        _log?.Error("Error while retrieving default price", ex);
                    }

                    try
                    {
                        // An offer is requested only when the default response arrived and reports
                        // no plus version. Otherwise _offerPriceInformationResponse keeps whatever
                        // value it already had.
                        if (_priceInformationResponse != null && !_priceInformationResponse.HasPlusVersion)
                        {
                            _offerPriceInformationResponse = await DiscountAndUrlHelper.GetOfferPriceInformationAsync(_parameter.AppInformation, DaysLeft > 0 ? Dialog.LicenseWithin : (FirstTimeDiscount ? Dialog.LicenseExpiredSpecialOffer : Dialog.LicenseExpired));
                        }
                    }
                    catch (Exception ex)
                    {
                        _log?.Error("Error while retrieving current price", ex);
                    }

                    // Update current price
                    if (_priceInformationResponse != null)
                    {
                        // Both prices are read for the yearly subscription license type.
                        DefaultPrice = GetPriceForLicenseType(_priceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                    }

                    if (_offerPriceInformationResponse != null)
                    {
                        CurrentPrice = GetPriceForLicenseType(_offerPriceInformationResponse.LicenseTypePriceInfo, LicenseType.SubscriptionYearly);
                    }
                    else
                    {
                        // Without an offer, both prices are equal, so IsPriceOffer evaluates
                        // false.
                        CurrentPrice = DefaultPrice;
                    }

                    // Discount and the paragraphs are computed properties, so they must be
                    // announced explicitly once the responses are stored.
                    InvokePropertyChanged(nameof(IsPriceOffer));
                    InvokePropertyChanged(nameof(Discount));
                    InvokePropertyChanged(nameof(Paragraph1Part1Text));
                    InvokePropertyChanged(nameof(Paragraph1Part2Text));
                    InvokePropertyChanged(nameof(Paragraph1Part3Text));
                });
            }
        }
    }
}
