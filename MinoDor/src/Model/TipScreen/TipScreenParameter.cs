using System;

namespace MinoDor.Model.TipScreen;

/// <summary>
/// Obsolete members remain so existing callers still compile. ImageUri and ShowTestimonial are
/// ignored, and OverridePrice replaces Price.
/// </summary>
public class TipScreenParameter : FeatureScreenParameter
{
    /// <summary>
    ///     Will trigger a telemetry event, if a license becomes expired, so that we know which licensesettings a user had to
    ///     expire in terms of telemetry.
    /// </summary>
    public string FunctionLimitationTelemetryKey { get; set; }

    /// <summary>
    ///     An url leading to an image of your software or optional specific purchased, premium, paid features
    /// </summary>
    [Obsolete("ImageUri property is obsolete. It will be ignored.")]
    public Uri ImageUri { get; set; }

    [Obsolete("Price property is obsolete. Please use OverridePrice property instead.")]
    public double Price { get; set; }

    [Obsolete("ShowTestimonial property is obsolete. It will be ignored.")]
    public bool ShowTestimonial { get; set; }
}
