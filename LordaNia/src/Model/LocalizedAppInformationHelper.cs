/*
 * Collects per-language information dictionaries for the application and switches them together.
 * Init gathers the merged application dictionaries whose source ends in
 * Resources/LocalizedInformation/LocalizedInformation.xaml. It also reads every matching .xaml
 * embedded in the main assembly's .g.resources and indexes those by their meta's LanguageName.
 * Each merged dictionary is then wrapped, with that index, in an AssemblyLocalizedInformation.
 * SetLocalizedInformationLanguage forwards a language name to every wrapper and does nothing until
 * Init has run.
 */
namespace LordaNia.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Resources;
    using System.Windows;
    using System.Windows.Markup;
    using Helper;

    internal class LocalizedAppInformationHelper
    {
        /// <summary>
        /// Null until Init runs, and rebuilt from scratch on every Init call.
        /// </summary>
        private List<AssemblyLocalizedInformation> _assemblyLocalizedInformations;

        internal void Init(Assembly mainAssembly)
        {
            this._assemblyLocalizedInformations = new List<AssemblyLocalizedInformation>();
            // Reads Application.Current, so a running WPF Application is required.
            var referencedDictionaries = GetReferencedLocalizedInformationDictionaries();
            // A null main assembly gives a null name, and "," is not a prefix of any assembly
            // FullName, so an ApplicationException is thrown.
            var assemblyLocalizedInformations =
                GetAssemblyAppLocalizedInformationEntries(mainAssembly?.GetName().Name);

            foreach (var assemblyDictionary in referencedDictionaries)
            {
                var assemblyLocalizedInformation =
                    new AssemblyLocalizedInformation(assemblyDictionary, assemblyLocalizedInformations);

                this._assemblyLocalizedInformations.Add(assemblyLocalizedInformation);
            }
        }

        internal void SetLocalizedInformationLanguage(string lang)
        {
            // Blank names, and a helper with no entries, are ignored.
            if (!string.IsNullOrWhiteSpace(lang) && this._assemblyLocalizedInformations != null &&
                this._assemblyLocalizedInformations.Count > 0)
            {
                foreach (var assemblyLocalizedInformation in this._assemblyLocalizedInformations)
                {
                    assemblyLocalizedInformation.SetLocalizedInformationLanguage(lang);
                }
            }
        }

        private static List<ResourceDictionary> GetReferencedLocalizedInformationDictionaries()
        {
            // Dictionaries without a Source, such as ones built in code, are excluded.
            return Application.Current.Resources.MergedDictionaries.Where(rd =>
                    rd.Source!=null && rd.Source.ToString()
                        .EndsWith("/Resources/LocalizedInformation/LocalizedInformation.xaml",
                            StringComparison.InvariantCultureIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Dictionaries that are empty or lack a LanguageMeta are skipped. Two embedded files with
        /// the same LanguageName make Add throw ArgumentException. For example, files for de and en
        /// yield the keys de and en, each mapped to its dictionary.
        /// </summary>
        internal static Dictionary<string, ResourceDictionary> GetAssemblyAppLocalizedInformationEntries(
            string assemblyName)
        {
            var appInformations = new Dictionary<string, ResourceDictionary>();

            var resourceDictionaries =
                GetResourceDictionaries(GetAppInformationDictionary(assemblyName));

            if (resourceDictionaries.Count > 0)
            {
                foreach (var dictionary in resourceDictionaries)
                {
                    if (dictionary != null && dictionary.Count > 0)
                    {
                        var key = dictionary.GetMetaKey();

                        if (!string.IsNullOrWhiteSpace(key) && dictionary[key] is LanguageMeta)
                        {
                            var meta = dictionary[key] as LanguageMeta;
                            appInformations.Add(meta.LanguageName, dictionary);
                        }
                    }
                }
            }

            return appInformations;
        }

        /// <summary>
        /// The entries are read into a list before the reader and its stream are closed; the stream
        /// values point into the loaded assembly's resources and stay readable.
        /// </summary>
        private static List<DictionaryEntry> GetAppInformationDictionary(string domain)
        {
            // Matches the assembly by simple name, because FullName begins with the name followed
            // by a comma; App matches App but AppTools does not.
            var mainAssembly =
                Array.Find(AppDomain.CurrentDomain.GetAssemblies(),
                    p => p.FullName.StartsWith(domain + ",", StringComparison.InvariantCultureIgnoreCase)) ??
                throw new ApplicationException(domain + " assembly is not referenced");

            // WPF compiles page resources into the name.g.resources manifest resource, and its
            // absence raises the same exception.
            var resourcesStream = mainAssembly.GetManifestResourceStream(domain + ".g.resources") ??
                                  throw new ApplicationException(domain + " assembly is not referenced");

            using (var resourceReader = new ResourceReader(resourcesStream))
            {
                // The path test ignores case, and any .xaml whose key starts with
                // Resources/LocalizedInformation is taken.
                var appInformationEntries = resourceReader.Cast<DictionaryEntry>().Where(r =>
                    r.Key.ToString().StartsWith("Resources/LocalizedInformation", StringComparison.OrdinalIgnoreCase) &&
                    r.Key.ToString().EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)).ToList();

                return appInformationEntries;
            }
        }

        /// <summary>
        /// Entries whose value is not a Stream, or whose XAML root is not a ResourceDictionary, are
        /// dropped; malformed XAML throws from XamlReader.Load.
        /// </summary>
        private static List<ResourceDictionary> GetResourceDictionaries(List<DictionaryEntry> entries)
        {
            var resourceDictionaries = new List<ResourceDictionary>();

            if (entries.Count > 0)
            {
                foreach (var entryValue in entries.Select(e => e.Value))
                {
                    var appInformationStream = entryValue as Stream;
                    if (appInformationStream != null && XamlReader.Load(appInformationStream) is ResourceDictionary
                        resourceDictionary)
                        resourceDictionaries.Add(resourceDictionary);
                }
            }

            return resourceDictionaries;
        }
    }
}
