namespace MinoDor.Model
{
    /// <summary>
    /// Event names pair up as _shown and _clicked per screen, all under ScreenEventCategory.
    /// </summary>
    public static class TelemetryStringConstants
    {
        // Event category for limitation screens
        public const string ScreenEventCategory = "limitation_screens";
        
        // Trial limitation screen events
        public const string TipTrialFunctionLimitationShown = "tiptrial_functionlimitation_shown";
        /// <summary>
        /// A pair's names differ only in their suffix, so a renamed screen needs both changed
        /// together.
        /// </summary>
        public const string TipTrialFunctionLimitationClicked = "tiptrial_functionlimitation_clicked";
        
        // Trial running status screen events
        public const string TrialRunningShown = "trial_running_shown";
        /// <summary>
        /// Values are sent as they are, so changing one splits tracking into old and new event
        /// names.
        /// </summary>
        public const string TrialRunningClicked = "trial_running_clicked";
        
        // Trial over firsttime screen events
        public const string TrialOverFirstTimeShown = "trial_over_firsttime_shown";
        public const string TrialOverFirstTimeClicked = "trial_over_firsttime_clicked";
        
        // Trial over status screen events
        public const string TrialOverShown = "trial_over_shown";
        public const string TrialOverClicked = "trial_over_clicked";

        // Tip screen events
        public const string TipShown = "tip_shown";
        public const string TipClicked = "tip_clicked";
        
        // License screen events
        public const string LicenseShown = "license_shown";
        public const string LicenseClicked = "license_clicked";
        
        // License firsttime screen events
        public const string LicenseFirstTimeShown = "license_firsttime_shown";
        public const string LicenseFirstTimeClicked = "license_firsttime_clicked";
        
        // Free screen events
        public const string FreeScreenShown = "free_shown";
        public const string FreeScreenClicked = "free_clicked";
    }
}
