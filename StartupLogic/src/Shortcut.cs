/*
 * Wraps the shell's link object so shortcut files can be loaded, edited and saved through COM
 * interop. Each Shortcut creates one link object when constructed and keeps it in psl. Every
 * property and method calls through that object, and Save and Load reach the same object by
 * casting it to IPersistFile. The native methods return HRESULTs because of PreserveSig, and each
 * one goes through Marshal.ThrowExceptionForHR so failures surface as exceptions.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StartupLogic {
   public class Shortcut {
      // --------------------------------------------------------
      #region Interop

      internal static class UnsafeNativeMethods {
         #region Com Wrapper for IShellLink interface
         /// <summary>
         /// Creating an instance of this ComImport class activates the COM object with the
         /// attribute's class id. It is only ever used through casts to the interfaces below.
         /// </summary>
         [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
         internal class ShellLink { }

         /// <summary>
         /// Flags for GetPath. Of these, the Path getter uses SLGP_UNCPRIORITY.
         /// </summary>
         [Flags]
         internal enum EShellLinkGP : uint {
            SLGP_SHORTPATH = 0x1,
            SLGP_UNCPRIORITY = 0x2,
            SLGP_RAWPATH = 0x4
         }

         /// <summary>
         /// A 64-bit file time split into two 32-bit halves, low half first.
         /// </summary>
         [StructLayout(LayoutKind.Sequential, Pack = 4)]
         internal struct _FILETIME {
            public uint dwLowDateTime;
            public uint dwHighDateTime;
         }

         /// <summary>
         /// Sequential buffer that GetPath fills. Because of ByValTStr with the Unicode character
         /// set, the two names are fixed inline buffers of 260 and 14 UTF-16 characters.
         /// </summary>
         [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
         public struct FileDatas {
            public uint Attributes;

            public _FILETIME CreationTime;
            public _FILETIME LastAccessTime;
            public _FILETIME LastWriteTime;

            public uint FileSizeHigh;
            public uint FileSizeLow;
            public uint Reserved0;
            public uint Reserved1;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string AlternateName;
         }

         /// <summary>
         /// Methods are called by vtable slot, so their order must match the native interface.
         /// </summary>
         [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000010B-0000-0000-C000-000000000046")]
         internal interface IPersistFile {
            [PreserveSig]
            int GetClassID(out Guid pClassID);
            [PreserveSig]
            int IsDirty();
            [PreserveSig]
            int Load([MarshalAs(UnmanagedType.LPWStr)]string pszFileName, uint dwMode);
            [PreserveSig]
            int Save([MarshalAs(UnmanagedType.LPWStr)]string pszFileName, [MarshalAs(UnmanagedType.Bool)]bool fRemember);
            [PreserveSig]
            int SaveCompleted([MarshalAs(UnmanagedType.LPWStr)]string pszFileName);
            [PreserveSig]
            int GetCurFile([Out][MarshalAs(UnmanagedType.LPWStr)]StringBuilder pszIconPath);
         }

#pragma warning disable 108
         /// <summary>
         /// Interop calls these by slot, not by name. Reordering or removing a method shifts every
         /// later call onto the wrong native function.
         /// </summary>
         [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
         internal interface IShellLinkW {
            [PreserveSig]
            int GetPath([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxPath, ref FileDatas pfd, uint fFlags);
            [PreserveSig]
            int GetIDList(out IntPtr ppidl);
            [PreserveSig]
            int SetIDList(IntPtr pidl);
            [PreserveSig]
            int GetDescription([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cchMaxName);
            [PreserveSig]
            int SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            [PreserveSig]
            int GetWorkingDirectory([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cchMaxPath);
            [PreserveSig]
            int SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            [PreserveSig]
            int GetArguments([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cchMaxPath);
            [PreserveSig]
            int SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            [PreserveSig]
            int GetHotkey(out ushort pwHotkey);
            [PreserveSig]
            int SetHotkey(ushort pwHotkey);
            [PreserveSig]
            int GetShowCmd(out uint piShowCmd);
            [PreserveSig]
            int SetShowCmd(uint piShowCmd);
            [PreserveSig]
            int GetIconLocation([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cchIconPath,
                      out int piIcon);
            [PreserveSig]
            int SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            [PreserveSig]
            int SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);
            [PreserveSig]
            int Resolve(IntPtr hWnd, uint fFlags);
            [PreserveSig]
            int SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
         }
#pragma warning restore 108
         #endregion
      }
      #endregion

      // --------------------------------------------------------
      #region Constructors
      public Shortcut() {
         // Each instance owns its own link object, and nothing here releases it explicitly.
         this.psl = CreateLink();
      }

      public Shortcut(string path)
         : this() {
         Marshal.ThrowExceptionForHR(psl.SetPath(path));
      }

      #endregion
      // --------------------------------------------------------
      #region Public Properties
      public string Path {
         get {
            // Capacity and MaxCapacity are both 512, and MaxCapacity is passed as the number of
            // characters the shell may write.
            StringBuilder sb = new StringBuilder(512, 512);
            UnsafeNativeMethods.FileDatas fd;
            fd = new UnsafeNativeMethods.FileDatas();
            // The find data written into fd is discarded, and only the path text is returned.
            Marshal.ThrowExceptionForHR(psl.GetPath(sb, sb.MaxCapacity, ref fd, (uint)UnsafeNativeMethods.EShellLinkGP.SLGP_UNCPRIORITY));
            return sb.ToString();
         }
         set {
            Marshal.ThrowExceptionForHR(psl.SetPath(value));
         }
      }

      public string Description {
         get {
            StringBuilder sb = new StringBuilder(512, 512);
            Marshal.ThrowExceptionForHR(psl.GetDescription(sb, sb.MaxCapacity));
            return sb.ToString();
         }
         set {
            Marshal.ThrowExceptionForHR(psl.SetDescription(value));
         }
      }

      public string RelativePath {
         set {
            // Write-only. The second argument is reserved and passed as 0.
            Marshal.ThrowExceptionForHR(psl.SetRelativePath(value, 0));
         }
      }

      public string WorkingDirectory {
         get {
            StringBuilder sb = new StringBuilder(512, 512);
            Marshal.ThrowExceptionForHR(psl.GetWorkingDirectory(sb, sb.MaxCapacity));
            return sb.ToString();
         }
         set {
            Marshal.ThrowExceptionForHR(psl.SetWorkingDirectory(value));
         }
      }

      public string Arguments {
         get {
            StringBuilder sb = new StringBuilder(512, 512);
            Marshal.ThrowExceptionForHR(psl.GetArguments(sb, sb.MaxCapacity));
            return sb.ToString();
         }
         set {
            Marshal.ThrowExceptionForHR(psl.SetArguments(value));
         }
      }

      public ushort HotKey {
         get {
            ushort hotKey = 0;
            Marshal.ThrowExceptionForHR(psl.GetHotkey(out hotKey));
            return hotKey;
         }
         set {
            Marshal.ThrowExceptionForHR(psl.SetHotkey(value));
         }
      }

      /// <summary>
      /// Updates the shell link if it is damaged (e.g. if the target has been moved or renamed).
      /// </summary>
      public void Resolve(IntPtr hwnd, uint flags) {
         // hwnd is the parent window for any user interface the shell shows, and flags are
         // SLR_Flags values.
         Marshal.ThrowExceptionForHR(psl.Resolve(hwnd, flags));
      }

      public void Resolve() {
         // Resolves with no window handle and SLR_NO_UI, so no user interface is shown.
         Resolve(IntPtr.Zero, (uint)SLR_Flags.SLR_NO_UI);
      }

      #endregion
      // --------------------------------------------------------
      #region Private Methods
      private UnsafeNativeMethods.IPersistFile GetIPersistFile() {
         // The cast queries the same COM object for IPersistFile and throws InvalidCastException
         // if it is not supported.
         return (UnsafeNativeMethods.IPersistFile)psl;
      }

      public void Save(string fileName) {
         // fRemember true makes the saved file the object's current file.
         int hr = GetIPersistFile().Save(fileName, true);
         Marshal.ThrowExceptionForHR(hr);
      }

      public void Load(string fileName) {
         // STGM_READ, value 0, opens the file for reading only.
         int hr = GetIPersistFile().Load(fileName, (uint)STGM.STGM_READ);
         Marshal.ThrowExceptionForHR(hr);
      }
      #endregion
      // --------------------------------------------------------
      #region Private Fields
      UnsafeNativeMethods.IShellLinkW psl;
      #endregion

      /// <summary>
      /// Values are passed as the fFlags of Resolve. Of these, only SLR_NO_UI is used here.
      /// </summary>
      [Flags]
      enum SLR_Flags {
         SLR_ANY_MATCH = 0x2,
         SLR_INVOKE_MSI = 0x80,
         SLR_NOLINKINFO = 0x40,
         SLR_NOSEARCH = 0x10,
         SLR_NOTRACK = 0x20,
         SLR_NOUPDATE = 0x8,
         SLR_NO_UI = 0x01,
         SLR_UPDATE = 0x4
      };

      enum STGM {
         STGM_READ = 0x0
      };

      private static UnsafeNativeMethods.IShellLinkW CreateLink() {
         return (UnsafeNativeMethods.IShellLinkW)new UnsafeNativeMethods.ShellLink();
      }
   }
}
