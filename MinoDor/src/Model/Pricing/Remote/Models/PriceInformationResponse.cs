/*
 * PriceInformationResponseData and Product mirror the JSON of a product price request.
 * PriceInformationResponse holds the read-only result the pricing service builds from it: a
 * status, the prices and whether a plus version exists.
 */
using MinoDor.Model.Pricing.Remote.Enums;

namespace MinoDor.Model.Pricing.Remote.Models;

public class PriceInformationResponseData
{
    public Product Product { get; set; }
}

public class Product
{
    public LicenseTypePriceInfo LicenseTypePriceInfo { get; set; }

    public string[] AdditionalTags { get; set; }
}

public class PriceInformationResponse
{
    public PriceStatus Status { get; }
    public LicenseTypePriceInfo LicenseTypePriceInfo { get; }
    public bool HasPlusVersion { get; }

    public PriceInformationResponse(PriceStatus status, LicenseTypePriceInfo info, bool hasPlusVersion)
    {
        Status = status;
        LicenseTypePriceInfo = info;
        HasPlusVersion = hasPlusVersion;
    }
}
