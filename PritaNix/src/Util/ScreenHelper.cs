/*
 * Finds the box that encloses the work areas of all monitors by enumerating displays through
 * user32 and reading each monitor's info.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PritaNix.Util;

public class ScreenHelper
{
    private delegate bool MonitorEnumProc(IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct MonitorInfo
    {
        public int Size;
        public Rect Monitor;
        public Rect Work;
        public uint Flags;
    }

    private struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    [DllImport("user32.dll")]
    private static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MonitorInfo lpmi);

    public static (Point topLeft, Point bottomRight) GetVisibleArea()
    {
        // The extreme starting values let the first monitor's work area replace them; if no
        // monitor reports info, the result stays as MaxValue and MinValue.
        var minX = int.MaxValue;
        var minY = int.MaxValue;
        var maxX = int.MinValue;
        var maxY = int.MinValue;

        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, (IntPtr hMonitor, IntPtr hdcMonitor, ref Rect lprcMonitor, IntPtr dwData) =>
        {
            // GetMonitorInfo needs Size set to the struct size before the call.
            var mi = new MonitorInfo { Size = Marshal.SizeOf(typeof(MonitorInfo)) };
            if (GetMonitorInfo(hMonitor, ref mi))
            {
                minX = Math.Min(minX, mi.Work.Left);
                minY = Math.Min(minY, mi.Work.Top);
                maxX = Math.Max(maxX, mi.Work.Right);
                maxY = Math.Max(maxY, mi.Work.Bottom);
            }

            // Returning true continues enumeration to the next monitor.
            return true;
        }, IntPtr.Zero);

        // For example, work areas (0,0)-(1920,1040) and (1920,0)-(3840,1080) give (0,0) and
        // (3840,1080).
        return (new Point(minX, minY), new Point(maxX, maxY));
    }
}
