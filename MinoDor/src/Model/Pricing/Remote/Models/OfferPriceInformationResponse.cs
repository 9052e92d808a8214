/*
 * Turns a deserialized offer into flat values for one app, using defaults whenever the data or its
 * offer is null.
 */
using MinoDor.Model.Pricing.Remote.Enums;
using System;
using System.Linq;

namespace MinoDor.Model.Pricing.Remote.Models;

public class OfferPriceInformationResponse
{
    public PriceStatus Status { get; }
    public LicenseTypePriceInfo LicenseTypePriceInfo { get; }
    public bool IsOfferActive { get; }
    public string OfferKey { get; }
    public int Discount { get; }
    public DateTime ValidFrom { get; }
    public DateTime ValidTill { get; }

    public OfferPriceInformationResponse(int appId, PriceStatus status, OfferPriceInformationResponseData data)
    {
        Discount = 0;
        Status = status;
        LicenseTypePriceInfo = data?.Offer?.LicenseTypePriceInfo;
        IsOfferActive = data?.Offer?.Active ?? false;
        OfferKey = data?.Offer?.Key;

        // Picks the first product entry whose ProductId equals appId. For appId 7 with products 5
        // and 7 (20 percent), Discount becomes 20; with no match it stays 0.
        var offerProductForApp = data?.Offer?.Products.FirstOrDefault(a => a.ProductId == appId);

        if (offerProductForApp != null)
        {
            Discount = offerProductForApp.DisplayPercentageDiscount;
        }

        // Missing data yields MinValue to MaxValue, an unbounded range.
        ValidFrom = data?.Offer?.Validity.DateFrom ?? DateTime.MinValue;
        ValidTill = data?.Offer?.Validity.DateTill ?? DateTime.MaxValue;
    }
}
