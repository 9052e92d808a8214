/*
 * Loads XAML language files from disk as ResourceDictionary objects and finds the LanguageMeta
 * entry inside one. The meta key is either exactly LanguageMeta or ends with it, ignoring case.
 * GetLanguageMetaObjectFromLanguageResource goes through GetMetaKey and returns null for a null
 * dictionary, a missing key or a value of another type.
 */
namespace LordaNia.Helper
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Markup;
    using Model;

    internal static class InternalLanguageHelper
    {
        internal static string GetMetaKey(this ResourceDictionary dictionary)
        {
            // The first key that matches wins, and null is returned when no key matches.
            return dictionary.Keys.Cast<string>().FirstOrDefault(p =>
                p.Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase) ||
                p.EndsWith("LanguageMeta", StringComparison.CurrentCultureIgnoreCase));
        }

        internal static LanguageMeta GetLanguageMetaObjectFromLanguageResource(this ResourceDictionary dictionary)

        {
            if (dictionary == null) return null;

            var key = GetMetaKey(dictionary);
            if (string.IsNullOrEmpty(key)) return null;

            return dictionary[key] as LanguageMeta;
        }

        internal static ResourceDictionary LoadLanguageFilesAsResourceDictionary(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;

            var fileContent = File.ReadAllText(path);

            // A file whose XAML root is not a ResourceDictionary yields null rather than throwing.
            return XamlReader.Parse(fileContent) as ResourceDictionary;
        }
    }
}
