/*
 * Settings for the trial screen, with title and introduction keys for the running, over and
 * function-limitation states plus day counts; the optional title keys stay null unless set.
 */
using System;

namespace MinoDor.Model.TrialScreen;

public class TrialScreenParameter : FeatureScreenParameter
{
    public string OptionalTrialRunningTitleKey { get; set; } = null;
    public string OptionalTrialOverTitleKey { get; set; } = null;
    public string OptionalFunctionLimitationTitleKey { get; set; } = null;

    public string FunctionLimitationTelemetryKey { get; set; }

    public int DaysLeft { get; set; }

    public int MaxDays { get; set; }

    public string TrialRunningIntroductionKey { get; set; }

    public string TrialOverIntroductionKey { get; set; }

    public string FunctionLimitationIntroductionKey { get; set; }

    public string OptionalIntroductionKey { get; set; }

    /// <summary>
    /// Marked obsolete in favour of OverridePrice from the base settings.
    /// </summary>
    [Obsolete("Price property is obsolete. Please use OverridePrice property instead.")]
    public double Price { get; set; }
}
