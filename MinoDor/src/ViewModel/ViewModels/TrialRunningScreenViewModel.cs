/*
 * Trial screen shown while the trial is still running. It uses the TrialWithin dialog and fixed
 * telemetry actions.
 */
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.TrialScreen;
using AbLog.Commons.Interfaces;

namespace MinoDor.ViewModel.ViewModels
{
    public class TrialRunningScreenViewModel : TrialScreenViewModel
    {
        public override string TelemetryClickEventAction => "trial_running_clicked";
        public override string TelemetryShownEventAction => "trial_running_shown";

        public TrialRunningScreenViewModel(TrialScreenParameter parameter, IAbLog log = null) : base(parameter, Dialog.TrialWithin, log)
        {
        }
    }
}
