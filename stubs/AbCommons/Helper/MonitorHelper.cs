// Stand-in for the maker's AbCommons.Helper.MonitorHelper: the screens, through WinForms' Screen.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class MonitorHelper
    {
        public static List<Monitor> GetAllMonitors()
        {
            return Screen.AllScreens.Select(s => new Monitor
            {
                IsPrimary = s.Primary,
                WorkArea = new Rect(s.WorkingArea.X, s.WorkingArea.Y, s.WorkingArea.Width, s.WorkingArea.Height)
            }).ToList();
        }

        /// <returns>The monitor whose work area holds the point, or null.</returns>
        public static Monitor GetMonitorFromPoint(List<Monitor> monitors, double x, double y)
        {
            return monitors.FirstOrDefault(m => m.WorkArea.Contains(new System.Windows.Point(x, y)));
        }

        public static bool IsRectangleCompletelyInMonitor(Monitor monitor, Rect rect)
        {
            return monitor.WorkArea.Contains(rect);
        }

        /// <summary>A rectangle of the given size (shrunk to fit) in the middle of the monitor.</summary>
        public static Rect? GetCenteredAppRectInMonitor(Monitor monitor, double width, double height)
        {
            if (monitor == null)
                return null;
            var area = monitor.WorkArea;
            width = System.Math.Min(width, area.Width);
            height = System.Math.Min(height, area.Height);
            return new Rect(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2, width, height);
        }
    }
}
