/*
 * Shared base for trial screens. It turns the parameter's MaxDays and DaysLeft into counts, state
 * and translated texts. Title and introduction keys are chosen by trial context: running, expired,
 * or function limitation within a running trial. When a chosen key translates to an empty string,
 * a built-in key is used instead. Derived classes pick the dialog type and may replace the
 * feature-intro key.
 */
using AbCommons.Extensions;
using MinoDor.Model.Enums;
using MinoDor.Model.Pricing.Remote.Enums;
using MinoDor.Model.TrialScreen;
using AbTelemetry;
using LordaNia.Model;
using AbLog.Commons.Interfaces;
using System.Collections.Generic;
using System.Windows;

namespace MinoDor.ViewModel.ViewModels
{
    public abstract class TrialScreenViewModel : BuyScreenBaseViewModel
    {
        protected readonly TrialScreenParameter _parameter;

        protected virtual string _featureIntroKey => "MinoDor.TrialScreen.FeatureIntroTemplate";

        public Visibility DayLimitationVisibility => Visibility.Visible;
        /// <summary>
        /// Any positive DaysLeft counts as Active; zero or a negative value counts as Inactive.
        /// </summary>
        public TrialFeatureState FeatureState => DaysLeft > 0 ? TrialFeatureState.Active : TrialFeatureState.Inactive;
        public int MaxDays => _parameter.MaxDays;
        public string MaxDaysText => string.Format(Language.GetTranslation("MinoDor.TrialScreen.MaxDaysTemplate"), MaxDays);
        public int DaysLeft => _parameter.DaysLeft;
        /// <summary>
        /// With no days left, the expired text is shown without a number. Otherwise the template's
        /// {0} receives DaysLeft.
        /// </summary>
        public string DaysLeftText => DaysLeft > 0 ? string.Format(Language.GetTranslation("MinoDor.TrialScreen.RemainingDaysTemplate"), DaysLeft) : Language.GetTranslation("MinoDor.TrialScreen.Expired");
        /// <summary>
        /// For example, MaxDays 14 and DaysLeft 5 give 9. A negative DaysLeft would push the result
        /// above MaxDays.
        /// </summary>
        public int DaysPassed => MaxDays - DaysLeft;
        public string FeatureIntroText
        {
            get
            {
                string appName = GetAppTitleOrName();

                return string.Format(Language.GetTranslation(_featureIntroKey), appName);
            }
        }

        /// <summary>
        /// IntroductionText never returns null because of its "?? string.Empty", so Trim is called
        /// on a string in every case. Whitespace-only text also collapses the element.
        /// </summary>
        public Visibility IntroductionTextVisibility => string.IsNullOrEmpty(IntroductionText.Trim()) ? Visibility.Collapsed : Visibility.Visible;


        /// <summary>
        /// Looked up directly from the optional key, with no fallback text.
        /// </summary>
        public string AdditionalText => Language.GetTranslation(_parameter.OptionalIntroductionKey);

        public string IntroductionText
        {
            get
            {
                // With days left, the function-limitation key is used only for the
                // TrialFunctionUpgrade dialog and only when that key is non-null. Otherwise the
                // running key is used, and with no days left the trial-over key is used.
                string key = GetValueForTrialContext(_parameter.TrialRunningIntroductionKey, _parameter.TrialOverIntroductionKey, _parameter.FunctionLimitationIntroductionKey);

                string text = Language.GetTranslation(key);

                if (string.IsNullOrEmpty(text))
                    text = Language.GetTranslation("MinoDor.TrialRunningScreen.AdditionalText");

                return text ?? string.Empty;
            }
        }

        public string TitleText
        {
            get
            {
                string key = GetValueForTrialContext(_parameter.OptionalTrialRunningTitleKey, _parameter.OptionalTrialOverTitleKey, _parameter.OptionalFunctionLimitationTitleKey);

                string text = Language.GetTranslation(key);

                if (string.IsNullOrEmpty(text))
                {
                    // The built-in title templates follow the same context rule. The chosen
                    // template is formatted below with {0} as the app name and {1} as MaxDays.
                    key = GetValueForTrialContext("MinoDor.TrialRunningScreen.TitleTemplate", "MinoDor.TrialOverScreen.TitleTemplate", "MinoDor.TrialFunctionLimitationScreen.TitleTemplate");
                    text = Language.GetTranslation(key);
                }

                string appName = GetAppTitleOrName();

                return string.Format(text, appName, MaxDays);
            }
        }




        protected TrialScreenViewModel(TrialScreenParameter parameter, Dialog trialDialogType, IAbLog log = null) : base(log, parameter, trialDialogType)
        {
            _parameter = parameter;
        }

        protected override void LanguageChanged(LanguageMeta newLanguage)
        {
            // IntroductionTextVisibility is computed from IntroductionText, so both are refreshed
            // together.
            InvokePropertyChanged(nameof(TitleText));

            InvokePropertyChanged(nameof(IntroductionTextVisibility));
            InvokePropertyChanged(nameof(IntroductionText));
            
            InvokePropertyChanged(nameof(AdditionalText));
            InvokePropertyChanged(nameof(MaxDaysText));
            InvokePropertyChanged(nameof(DaysLeftText));

            InvokePropertyChanged(nameof(FeatureIntroText));
        }

        /// <summary>
        /// The dialog type matters only while days remain. With DaysLeft ≤ 0, the expired value is
        /// returned even for a function-limitation dialog. A function value equal to default(T),
        /// such as a null key, falls back to the running value.
        /// </summary>
        private T GetValueForTrialContext<T>(T trialRunningValue, T trialExpiredValue, T functionLimitationValue = default)
        {
            if (DaysLeft > 0)
            {
                if (_trialDialogType == Dialog.TrialFunctionUpgrade && !EqualityComparer<T>.Default.Equals(functionLimitationValue, default))
                {
                    return functionLimitationValue;
                }
                else
                {
                    return trialRunningValue;
                }
            }
            else
                return trialExpiredValue;
        }
    }
}
