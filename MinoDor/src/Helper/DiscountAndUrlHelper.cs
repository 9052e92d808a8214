/*
 * Builds store links and fetches price data for the upsell dialogs. Each Dialog maps to a path
 * segment and to one of two discount tiers, and the tier picks the function name at the head of
 * the link. GetOfferUrl fills the four-slot link template from those maps and the app's promo tag.
 * The two async methods ask RemotePricingService for prices. They return null rather than a
 * response that is not ready, not an offer, or outside its validity window.
 */
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.Model.Pricing.Remote;
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.Pricing.Remote.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MinoDor.Helper
{
    public static class DiscountAndUrlHelper
    {
        /// <summary>
        /// Slots in order: function, app id, dialog segment, promo tag.
        /// </summary>
        private const string _baseUrl = "https://go.shopvendor.example/{0}/{1}/{2}/{3}";

        /// <summary>
        /// A Dialog absent from this map or from _dialogDiscounts makes the indexers below throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Dialog, string> _dialogStrings = new Dictionary<Dialog, string>()
        {
            { Dialog.Donation, "donation" },
            { Dialog.DonationFunctionUpgrade, "donation-functionupgrade" },
            { Dialog.LicenseWithin, "license-within" },
            { Dialog.LicenseExpired, "license-expired" },
            { Dialog.LicenseExpiredSpecialOffer, "license-expired-specialoffer" },
            { Dialog.TrialWithin, "trial-within" },
            { Dialog.TrialExpiredSpecialOffer, "trial-expired-specialoffer" },
            { Dialog.TrialExpired, "trial-expired" },
            { Dialog.TrialFunctionUpgrade, "trial-functionupgrade" },
            { Dialog.Free, "free" }
        };

        /// <summary>
        /// Only the Offer tier makes GetOfferPriceInformationAsync contact the pricing service.
        /// </summary>
        private static readonly Dictionary<Dialog, Discount> _dialogDiscounts = new Dictionary<Dialog, Discount>()
        {
            { Dialog.Donation, Discount.None },
            { Dialog.DonationFunctionUpgrade, Discount.None },
            { Dialog.LicenseWithin, Discount.None },
            { Dialog.LicenseExpired, Discount.None },
            { Dialog.LicenseExpiredSpecialOffer, Discount.Offer },
            { Dialog.TrialWithin, Discount.None },
            { Dialog.TrialExpiredSpecialOffer, Discount.Offer },
            { Dialog.TrialExpired, Discount.None },
            { Dialog.TrialFunctionUpgrade, Discount.None },
            { Dialog.Free, Discount.Offer }
        };

        private static readonly Dictionary<Discount, string> _functions = new Dictionary<Discount, string>()
        {
            { Discount.None, "inappadbuyfull" },
            { Discount.Offer, "inappadbuydiscount" },
        };

        private enum Discount
        {
            None, Offer,
        }

        /// <summary>
        /// Example: LicenseWithin, daysLeft 5 and promo tag "Summer-Portal" give segment
        /// "license-within-5-portal" and function "inappadbuyfull". The whole link is then
        /// lowercased.
        /// </summary>
        public static string GetOfferUrl(AppInformation appInformation, Dialog dialog, int daysLeft = -1)
        {
            Guard.ThrowIfNull(appInformation, nameof(appInformation));
            Guard.ThrowIfNullorLess(appInformation.AppId, nameof(appInformation.AppId));
            Guard.ThrowIfNullOrWhitespace(appInformation.PromoTag, nameof(appInformation.PromoTag));

            // Get the base tag and function
            var tag = appInformation.PromoTag.ToLower();
            string goString = _dialogStrings[dialog];

            // The default daysLeft of -1, like any value of zero or less, adds no day suffix.
            if (dialog == Dialog.LicenseWithin && daysLeft > 0)
            {
                goString += $"-{daysLeft}";
            }

            // The promo tag is tested lowercased, so "-Portal" matches too.
            if (tag.EndsWith("-portal"))
            {
                goString += "-portal";
            }

            Discount discount = _dialogDiscounts[dialog];
            string function = _functions[discount];

            // The original-case PromoTag goes into the link, but the final ToLower makes the whole
            // link lowercase anyway.
            return string.Format(_baseUrl, function, appInformation.AppId, goString, appInformation.PromoTag).ToLower();
        }

        public static async Task<OfferPriceInformationResponse> GetOfferPriceInformationAsync(AppInformation appInformation, Dialog dialog)
        {
            Guard.ThrowIfNull(appInformation, nameof(appInformation));
            Guard.ThrowIfNullorLess(appInformation.AppId, nameof(appInformation.AppId));

            // Dialogs in the None tier return null without any remote call.
            if (_dialogDiscounts[dialog] == Discount.Offer)
            {
                var response = await RemotePricingService.Instance.GetOfferPriceInformationAsync(appInformation);

                // Check, if offer is still active/valid 
                if (response.Status == PriceStatus.Ready && response.IsOfferActive && DateTime.UtcNow >= response.ValidFrom && DateTime.UtcNow <= response.ValidTill)
                {
                    return response;
                }
            }

            return null;
        }

        public static async Task<PriceInformationResponse> GetPriceInformationAsync(AppInformation appInformation)
        {
            Guard.ThrowIfNull(appInformation, nameof(appInformation));
            Guard.ThrowIfNullorLess(appInformation.AppId, nameof(appInformation.AppId));

            var response = await RemotePricingService.Instance.GetPriceInformationAsync(appInformation);

            // Any status other than Ready is reported to callers as null.
            return response.Status == PriceStatus.Ready ? response : null;
        }
    }
}
