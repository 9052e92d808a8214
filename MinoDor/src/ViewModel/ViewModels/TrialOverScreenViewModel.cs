/*
 * Trial-expired screen. The firstTimeDiscount flag selects both the dialog type and the telemetry
 * action names.
 */
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.TrialScreen;
using AbLog.Commons.Interfaces;

namespace MinoDor.ViewModel.ViewModels
{
    public class TrialOverScreenViewModel : TrialScreenViewModel
    {
        

        public override string TelemetryClickEventAction { get; }
        public override string TelemetryShownEventAction { get; }

        /// <summary>
        /// The flag decides once, at construction: with it, the dialog is TrialExpiredSpecialOffer
        /// and the actions use "firsttime" names; without it, the dialog is TrialExpired and the
        /// plain names are used.
        /// </summary>
        public TrialOverScreenViewModel(TrialScreenParameter parameter, IAbLog log = null, bool firstTimeDiscount = false) : base(parameter, firstTimeDiscount ? Dialog.TrialExpiredSpecialOffer : Dialog.TrialExpired, log)
        {
            TelemetryClickEventAction = firstTimeDiscount ? "trial_over_firsttime_clicked" : "trial_over_clicked";
            TelemetryShownEventAction = firstTimeDiscount ? "trial_over_firsttime_shown" : "trial_over_shown";
        }
    }
}
