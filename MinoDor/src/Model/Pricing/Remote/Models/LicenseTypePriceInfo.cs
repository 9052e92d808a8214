/*
 * Shapes that the pricing service deserializes from JSON, with property names matched regardless
 * of case. A product or offer carries prices for a yearly subscription, a lifetime license and the
 * current version, each in four currencies. An offer also has per-product display discounts and a
 * validity range.
 */
using System;
using System.Text.Json.Serialization;

namespace MinoDor.Model.Pricing.Remote.Models;

public class LicenseTypePriceInfo
{
    public Prices SubscriptionYearly { get; set; }
    
    public Prices Lifetime { get; set; }
    
    public Prices CurrentVersion { get; set; }
}

public class Prices
{
    public double EUR { get; set; }
    
    public double USD { get; set; }

    public double CHF { get; set; }
    
    public double GBP { get; set; }
}

public class OfferPriceInformationResponseData
{
    public Offer Offer { get; set; }
}

public class Offer
{
    public bool Active { get; set; }

    public string Key { get; set; }

    public LicenseTypePriceInfo LicenseTypePriceInfo { get; set; }

    public OfferProduct[] Products { get; set; }

    public Validity Validity { get; set; }
}

public class OfferProduct
{
    public int DisplayPercentageDiscount { get; set; }

    public int ProductId { get; set; }

    public Prices DisplayPrice { get; set; }
}

public class Validity
{
    public DateTime DateFrom { get; set; }

    public DateTime DateTill { get; set; }
}
