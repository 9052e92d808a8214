#region using

#endregion

namespace MinoDor.Model.Pricing.Remote.Enums
{
    /// <summary>
    ///     Represents the type of dialog that is shown.
    /// </summary>
    public enum Dialog
    {
        /// <summary>
        /// Members are numbered from zero by order, so inserting one shifts the values of all that
        /// follow.
        /// </summary>
        Donation,
        DonationFunctionUpgrade,
        LicenseWithin,
        LicenseExpired,
        LicenseExpiredSpecialOffer,
        TrialWithin,
        TrialExpiredSpecialOffer,
        TrialExpired,
        TrialFunctionUpgrade,
        Free,
    }
}
