/*
 * Turns a KnownFolder value into a folder path on disk. It looks up the value's fixed ID in a
 * table and passes it to the Windows shell function SHGetKnownFolderPath.
 */
namespace StartupStar.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public static class KnownFolderHelper
    {
        /// <summary>
        /// Only these six folders are mapped. GetPath throws KeyNotFoundException for any other
        /// KnownFolder value.
        /// </summary>
        private static readonly Dictionary<KnownFolder, Guid> _guids = new Dictionary<KnownFolder, Guid>
    {
        [KnownFolder.Contacts] = new Guid("56784854-C6CB-462B-8169-88E350ACB882"),
        [KnownFolder.Downloads] = new Guid("374DE290-123F-4565-9164-39C4925E467B"),
        [KnownFolder.Favorites] = new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD"),
        [KnownFolder.Links] = new Guid("BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968"),
        [KnownFolder.SavedGames] = new Guid("4C5C32FF-BB9D-43B0-B5B4-2D72E54EAAA4"),
        [KnownFolder.SavedSearches] = new Guid("7D1D3A04-DEBB-4115-95CF-2F29DA2920DA"),
    };

        /// <summary>
        /// PreserveSig = false makes a failing HRESULT from the shell become an exception, and
        /// returns the out path as the string result. Passing flags 0 and token 0 asks for the
        /// current user's folder with default behaviour.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
        private static extern string SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
            uint dwFlags,
            uint hToken = 0);

        public static string GetPath(KnownFolder knownFolder)
        {
            return SHGetKnownFolderPath(_guids[knownFolder], 0);
        }
    }
}
