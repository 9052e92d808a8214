/*
 * Purchase screen view model for the Free dialog type. It adds a translated title that has the app
 * title or name inserted, and names its telemetry actions.
 */
using MinoDor.Model.FreeScreen;
using AbLog.Commons.Interfaces;
using MinoDor.Model.Pricing.Remote.Enums;
using AbTelemetry;

namespace MinoDor.ViewModel.ViewModels;

public class FreeScreenViewModel : BuyScreenBaseViewModel
{
    /// <summary>
    /// The app title or name fills the format placeholder of the translated title string.
    /// </summary>
    public string TitleText => string.Format(Language.GetTranslation("MinoDor.FreeScreen.Title"), GetAppTitleOrName());
    public override string TelemetryClickEventAction => "free_clicked";
    public override string TelemetryShownEventAction => "free_shown";

    public FreeScreenViewModel(IAbLog log, FreeScreenParameter parameter) : base(log, parameter, Dialog.Free)
    {
    }

    /// <summary>
    /// Replaces the base override without calling it, so a language change re-raises only
    /// TitleText.
    /// </summary>
    protected override void LanguageChanged(LordaNia.Model.LanguageMeta newLanguage)
    {
        InvokePropertyChanged(nameof(TitleText));
    }
}
