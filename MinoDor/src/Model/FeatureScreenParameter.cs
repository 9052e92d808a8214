/*
 * Settings for a screen that lists up to four features, each given as a title key, a description
 * key and an icon key, on top of the shared screen settings from the base class.
 */
namespace MinoDor.Model;

public class FeatureScreenParameter : ScreenParameterBase
{
    /// <summary>
    ///     The main reason to display this license screen
    /// </summary>
    public string Feature1Key { get; set; }

    /// <summary>
    /// Slots two to four follow the same pattern as the first.
    /// </summary>
    public string Feature2Key { get; set; }
    public string Feature3Key { get; set; }
    public string Feature4Key { get; set; }

    public string Feature1DescriptionKey { get; set; }
    public string Feature2DescriptionKey { get; set; }
    public string Feature3DescriptionKey { get; set; }
    public string Feature4DescriptionKey { get; set; }

    public string Feature1IconKey { get; set; }
    public string Feature2IconKey { get; set; }
    public string Feature3IconKey { get; set; }
    public string Feature4IconKey { get; set; }

    public string OptionalNoThanksCaptionKey { get; set; } = null;
}
