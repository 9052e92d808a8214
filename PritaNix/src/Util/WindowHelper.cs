/*
 * Builds a Thickness from system frame metrics in which each side adds the non-client frame and
 * the resize border, and the top also subtracts the caption height.
 */
using System.Windows;

namespace PritaNix.Util;

public class WindowHelper
{
    /// <summary>
    /// A new value is built on every read, so it follows the current system settings.
    /// </summary>
    public static Thickness MaximizeFix => new(
        SystemParameters.WindowNonClientFrameThickness.Left + SystemParameters.WindowResizeBorderThickness.Left,
        SystemParameters.WindowNonClientFrameThickness.Top + SystemParameters.WindowResizeBorderThickness.Top - SystemParameters.CaptionHeight,
        SystemParameters.WindowNonClientFrameThickness.Right + SystemParameters.WindowResizeBorderThickness.Right,
        SystemParameters.WindowNonClientFrameThickness.Bottom + SystemParameters.WindowResizeBorderThickness.Bottom
    );
}
