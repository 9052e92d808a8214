// Stand-in for the maker's AbCommons.Helper.WindowHelper (older name: AlbeLix.Helper).
using System.Windows;

namespace AbCommons.Helper
{
    public static class WindowHelper
    {
        /// <summary>Sizes the window to its content's desired size (plus the window frame).</summary>
        public static void ResizeToContent(Window window, FrameworkElement content)
        {
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.MaxWidth = SystemParameters.WorkArea.Width;
            window.MaxHeight = SystemParameters.WorkArea.Height;
        }
    }
}
