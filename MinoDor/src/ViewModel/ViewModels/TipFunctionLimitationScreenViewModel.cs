/*
 * Tip screen for a reached function limit. It passes DonationFunctionUpgrade to the base class,
 * titles itself with the app name, and takes its telemetry label from the parameter's
 * FunctionLimitationTelemetryKey while using fixed click and shown actions.
 */
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.TipScreen;
using LordaNia.Model;
using AbLog.Commons.Interfaces;

namespace MinoDor.ViewModel.ViewModels
{
    public class TipFunctionLimitationScreenViewModel : BuyScreenBaseViewModel
    {
        private readonly TipScreenParameter _parameter;

        /// <summary>
        /// The translated title is expected to hold a {0} slot, which receives the app title or
        /// name.
        /// </summary>
        public string TitleText => string.Format(Language.GetTranslation("MinoDor.TipFunctionLimitationScreen.Title"), GetAppTitleOrName());

        public override string TelemetryClickEventAction => "tiptrial_functionlimitation_clicked";
        public override string TelemetryShownEventAction => "tiptrial_functionlimitation_shown";
        public override string TelemetryEventLabel => _parameter.FunctionLimitationTelemetryKey;

        public TipFunctionLimitationScreenViewModel(TipScreenParameter parameter, IAbLog log = null) : base(log, parameter, Dialog.DonationFunctionUpgrade)
        {
            _parameter = parameter;
        }

        /// <summary>
        /// The title is the only text this class adds, so it is the only property refreshed.
        /// </summary>
        protected override void LanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(TitleText));
        }
    }
}
