/*
 * Converts a file's icon into a WPF ImageSource, using the icon Windows associates with the file
 * and, failing that, the first icon extracted through shell32.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;

namespace StartupStarLogic
{
    public class IconHelper
    {
        public IconHelper()
        {
        }

        // Get a Icon from a File
        [DllImport("shell32.dll")]
        private static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

        // Dispose the HIcon created
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Returns null when the file doesn't exist. In the fallback, the native handle from
        /// ExtractIcon is turned into a bitmap source first and released with DestroyIcon
        /// afterwards.
        /// </summary>
        public static ImageSource GetIconImage(string path)
        {
            ImageSource result = null;
            if (File.Exists(path))
            {
                using (Icon iconForFile = Icon.ExtractAssociatedIcon(path))
                {
                    if (iconForFile == null)
                    {
                        IntPtr hIcon = IntPtr.Zero;
                        int nIconPos = 0;
                        // Index 0 asks for the first icon stored in the file.
                        hIcon = ExtractIcon(Process.GetCurrentProcess().Handle, path, nIconPos);
                        using (Icon sysIcon = Icon.FromHandle(hIcon))
                        {
                            result = Imaging.CreateBitmapSourceFromHIcon(sysIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                        }
                        DestroyIcon(hIcon);
                    }
                    else
                    {
                        result = Imaging.CreateBitmapSourceFromHIcon(iconForFile.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    }
                }
            }
            return result;
        }
    }
}
