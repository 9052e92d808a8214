using System;
using System.Runtime.InteropServices;

namespace LordaNia.Model
{
    /// <summary>
    /// Display names of folders as the Windows shell shows them, in the user's language.
    /// </summary>
    public static class FolderApi
    {
        private const uint SHGFI_DISPLAYNAME = 0x200;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <returns>The shell's name of the folder, or null when the shell does not know the path.</returns>
        public static string GetDisplayName(string path)
        {
            var info = new SHFILEINFO();
            return SHGetFileInfo(path, 0, ref info, (uint)Marshal.SizeOf(info), SHGFI_DISPLAYNAME) == IntPtr.Zero ? null : info.szDisplayName;
        }
    }
}
