/*
 * Price lookup states whose numeric values equal HTTP status codes; Unknown is zero, the enum's
 * default value.
 */
#region using

#endregion

namespace MinoDor.Model.Pricing.Remote.Enums
{
    public enum PriceStatus
    {
        Unknown = 0,
        Ready = 200,
        Unauthorized = 403,
        ProductNotFound = 404,
        TooManyRequests = 429,
        ServerError = 500,
        ServerMaintenance = 503
    }
}
