// Stand-in for the maker's AbCommons.Helper.WindowsVersionHelper (older name: AlbeLix.WindowsVersionInfo).
using System;

namespace AbCommons.Helper
{
    /// <summary>Windows versions in release order, so they compare with &lt; and &gt;.</summary>
    public enum WindowsVersion
    {
        Unknown,
        WindowsXP,
        WindowsVista,
        Windows7,
        Windows8,
        Windows10
    }

    public static class WindowsVersionHelper
    {
        public static WindowsVersion Version
        {
            get
            {
                var v = Environment.OSVersion.Version;
                // Elsewhere (Mono) the stand-ins serve the Windows APIs in their newest form.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return WindowsVersion.Windows10;
                if (v.Major >= 10)
                    return WindowsVersion.Windows10;
                if (v.Major == 6)
                    return v.Minor == 0 ? WindowsVersion.WindowsVista : v.Minor == 1 ? WindowsVersion.Windows7 : WindowsVersion.Windows8;
                return v.Major == 5 ? WindowsVersion.WindowsXP : WindowsVersion.Unknown;
            }
        }

        public static bool is64bit() => Environment.Is64BitOperatingSystem;
    }
}
