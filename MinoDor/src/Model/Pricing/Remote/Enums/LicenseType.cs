/*
 * Three license kinds: CurrentVersion, SubscriptionYearly and Lifetime.
 */
#region using

#endregion

namespace MinoDor.Model.Pricing.Remote.Enums
{
    public enum LicenseType
    {
        CurrentVersion,
        SubscriptionYearly,
        Lifetime
    }
}
