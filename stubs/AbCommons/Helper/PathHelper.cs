// Stand-in for the maker's AbCommons.Helper.PathHelper.
using System.IO;

namespace AbCommons.Helper
{
    public static class PathHelper
    {
        /// <summary>dir\name.ext, or dir\name (1).ext, (2), ... for the first one that does not exist.</summary>
        public static string GetUniqueFilePath(string directory, string baseName, string extension)
        {
            var path = Path.Combine(directory, baseName + extension);
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(directory, $"{baseName} ({i}){extension}");
            return path;
        }
    }
}
