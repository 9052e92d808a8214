/*
 * Plain tip screen that passes the Donation dialog to the base class. It adds a title formatted
 * with the app title or name and fixed click and shown telemetry actions.
 */
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.TipScreen;
using LordaNia.Model;
using AbLog.Commons.Interfaces;

namespace MinoDor.ViewModel.ViewModels
{
    public class TipScreenViewModel : BuyScreenBaseViewModel
    {
        public string TitleText => string.Format(Language.GetTranslation("MinoDor.TipScreen.Title"), GetAppTitleOrName());

        public override string TelemetryClickEventAction => "tip_clicked";
        public override string TelemetryShownEventAction => "tip_shown";

        /// <summary>
        /// The parameter is handed only to the base class, and no telemetry label is overridden
        /// here.
        /// </summary>
        public TipScreenViewModel(TipScreenParameter parameter, IAbLog log = null) : base(log, parameter, Dialog.Donation)
        {
        }

        protected override void LanguageChanged(LanguageMeta newLanguage)
        {
            InvokePropertyChanged(nameof(TitleText));
        }
    }
}
