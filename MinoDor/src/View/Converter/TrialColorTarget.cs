/*
 * Trial view elements that can be targeted when picking a color.
 */
namespace MinoDor.View.Converter {
    public enum TrialColorTarget {
        Title,
        MaxDays,
        DaysLeft,
        ProgressBar,
        FeatureStateBadge,
        BuyPrice,
        Header,
        Divider
    }
}
