/*
 * Trial screen variant for a reached function limit. It uses TrialFunctionUpgrade as the dialog
 * type and its own feature-intro key, hides the day-limitation element, and labels telemetry with
 * the parameter's function-limitation key.
 */
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.TrialScreen;
using LordaNia.Model;
using AbLog.Commons.Interfaces;
using System.Windows;

namespace MinoDor.ViewModel.ViewModels
{
    public class TrialFunctionLimitationScreenViewModel : TrialScreenViewModel
    {
        protected override string _featureIntroKey => "MinoDor.TrialFunctionLimitationScreen.AdvantagesParagraphFallback";

        /// <summary>
        /// The "new" modifier hides the base property rather than overriding it. Only access typed
        /// as this class sees Collapsed, while access through TrialScreenViewModel still gets
        /// Visible.
        /// </summary>
        public new Visibility DayLimitationVisibility => Visibility.Collapsed;

        public override string TelemetryClickEventAction => "tiptrial_functionlimitation_clicked";
        public override string TelemetryShownEventAction => "tiptrial_functionlimitation_shown";
        public override string TelemetryEventLabel => _parameter.FunctionLimitationTelemetryKey;

        public TrialFunctionLimitationScreenViewModel(TrialScreenParameter parameter, IAbLog log = null) : base(parameter, Dialog.TrialFunctionUpgrade, log) { }
    }
}
