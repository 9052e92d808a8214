using LordaNia.Model;
using LordaNia.ViewModels;
using System;

namespace LordaNia
{
    /// <summary>
    /// Static entry point that resolves the special folder to its path before asking FolderApi for
    /// the translated display name.
    /// </summary>
    public static class Api
    {
        /// <summary>
        /// Gets the translated display name of the given special folder.
        /// </summary>
        /// <param name="folder">The <see cref="System.Environment.SpecialFolder"/>.</param>
        /// <returns>The display name of the folder path.</returns>
        public static string GetDisplayNameForFolder(Environment.SpecialFolder folder)
        {
            return Model.FolderApi.GetDisplayName(Environment.GetFolderPath(folder));
        }

    }
}
