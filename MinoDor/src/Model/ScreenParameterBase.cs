using AbCommons.Models;
using MinoDor.Model.Interfaces;
using LordaNia;
using System.Windows;

namespace MinoDor.Model;

/// <summary>
/// Settings shared by every screen. WindowStartupLocation defaults to CenterOwner, so a screen is
/// centered on its owner unless a caller changes it.
/// </summary>
public class ScreenParameterBase : IPriceInformation
{
    public AppInformation AppInformation { get; set; }

    public Language Language { get; set; }

    /// <summary>
    ///     Specifies where the screen should start relative to owner window
    /// </summary>
    public WindowStartupLocation WindowStartupLocation { get; set; } = WindowStartupLocation.CenterOwner;

    public string OverrideWebsiteLink { get; set; }

    /// <summary>
    ///     Overrides the displayed price (into €) in all MinoDorScreens
    /// </summary>
    public double OverridePrice { get; set; }

    /// <summary>
    ///  Overrides the logo icon key in all MinoDorScreens
    /// </summary>
    public string LogoIconKey { get; set; }
}
