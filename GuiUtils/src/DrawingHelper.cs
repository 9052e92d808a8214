namespace GuiUtils
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Timelines for storyboards that find their target by name.
    /// </summary>
    public static class DrawingHelper
    {
        /// <summary>Fades the named element in to full opacity.</summary>
        public static Timeline OpacityInAnimation(string targetName, TimeSpan duration) => OpacityAnimation(targetName, 1, duration);

        /// <summary>Fades the named element out to transparent.</summary>
        public static Timeline OpacityOutAnimation(string targetName, TimeSpan duration) => OpacityAnimation(targetName, 0, duration);

        private static Timeline OpacityAnimation(string targetName, double to, TimeSpan duration)
        {
            var animation = new DoubleAnimation { To = to, Duration = new Duration(duration) };
            Storyboard.SetTargetName(animation, targetName);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            return animation;
        }
    }
}
