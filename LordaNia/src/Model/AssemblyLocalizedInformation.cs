/*
 * Tracks one library assembly's localized app-information dictionary that is merged into the
 * application resources, together with that assembly's per-language dictionaries returned by
 * LocalizedAppInformationHelper. On construction it copies matching values from the main
 * application's files into those per-language dictionaries, so the main app's texts replace the
 * library's. SetLocalizedInformationLanguage then picks the closest available language and swaps
 * the merged dictionary in place, keeping its position in MergedDictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LordaNia.Helper;

namespace LordaNia.Model
{
    /// <summary>
    /// Helper class which represents one localized Information resource dictionary.
    /// </summary>
    internal class AssemblyLocalizedInformation
    {
        public string Name { get; }
        /// <summary>
        /// The dictionary currently merged into the application; each successful switch replaces
        /// it, and it is used to find the slot to swap.
        /// </summary>
        private ResourceDictionary? ResourceDictionary { get; set; }
        private readonly Dictionary<string, ResourceDictionary> _assemblyDictionaries;

        public AssemblyLocalizedInformation(ResourceDictionary resourceDictionary, Dictionary<string, ResourceDictionary> mainAppLanguageFiles)
        {
            ResourceDictionary = resourceDictionary;
            _assemblyDictionaries = new Dictionary<string, ResourceDictionary>();
            var languageMeta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(ResourceDictionary);

            // An empty AssemblyName stops construction with a NullReferenceException naming the
            // dictionary's Source URI.
            if (string.IsNullOrEmpty(languageMeta.AssemblyName))
                throw new NullReferenceException("LanguageMeta has no AssemblyName in ResourceDictionary " + ResourceDictionary.Source.AbsoluteUri);

            Name = languageMeta.AssemblyName;
            // Keyed by language name, the way SetOverwrittenEntries and
            // GetBestLocalizedInformationLanguage read it.
            _assemblyDictionaries = LocalizedAppInformationHelper.GetAssemblyAppLocalizedInformationEntries(Name);
            SetOverwrittenEntries(_assemblyDictionaries, mainAppLanguageFiles);
        }
        
        /// <summary>
        /// Overwrites the referenced localized informations from the main application.
        /// </summary>
        private void SetOverwrittenEntries(Dictionary<string, ResourceDictionary> assemblyDictionaries, Dictionary<string, ResourceDictionary> mainAppLanguageFiles)
        {
            // Nothing is copied unless the current dictionary, the library's per-language
            // dictionaries and the main app's files are all non-empty.
            if (ResourceDictionary == null || ResourceDictionary.Count <= 0) return;
            if (!(assemblyDictionaries is { Count: > 0 }) || !(mainAppLanguageFiles is { Count: > 0 })) return;

            // Key is language name
            foreach (var assemblyDictionary in assemblyDictionaries)
            {
                if (assemblyDictionary.Value == null || assemblyDictionary.Value.Count == 0) continue;
                //overwrite language
                var mainAppLanguageFileKey = assemblyDictionary.Key;

                // Only languages present on both sides are merged.
                if (!mainAppLanguageFiles.ContainsKey(mainAppLanguageFileKey))
                    continue;
                
                //Language which should overwrite the library's language
                var libraryLanguageFileValue = assemblyDictionary.Value;

                var mainAppLanguageFileValue = mainAppLanguageFiles[mainAppLanguageFileKey];
                if (mainAppLanguageFileValue == null || mainAppLanguageFileValue.Count == 0) continue;

                // Key is resource name
                var metaKey = InternalLanguageHelper.GetMetaKey(libraryLanguageFileValue);
                // Keys come from the current dictionary, not the per-language one; e.g. current
                // holds Title and the main app's de has Title="App", so the library's de Title
                // becomes "App".
                foreach (var entry in ResourceDictionary.Keys)
                {
                    var resourceName = entry as string;
                    if(string.IsNullOrEmpty(resourceName)) continue;
                    // The meta entry is never copied, so each library dictionary keeps its own
                    // meta.
                    if(resourceName.Equals(metaKey, StringComparison.OrdinalIgnoreCase)) continue;

                    if (mainAppLanguageFileValue.Contains(resourceName))
                    {
                        // Writes into the passed-in dictionary objects, so any other holder of
                        // them sees the change.
                        libraryLanguageFileValue[resourceName] = mainAppLanguageFileValue[resourceName];
                    }
                }
            }
        }
        
        /// <summary>
        /// Sets the localized information language.
        /// </summary>
        /// <param name="lang">The language.</param>
        public void SetLocalizedInformationLanguage(string lang)
        {
            // Returns quietly for a blank code, no per-language dictionaries or no running
            // Application.
            if (string.IsNullOrWhiteSpace(lang) || ResourceDictionary == null || _assemblyDictionaries is not { Count: > 0 }
                                                || Application.Current == null)
                return;
            var languageToUse = GetBestLocalizedInformationLanguage(lang, _assemblyDictionaries);
            if (languageToUse == null)
                return;
            var newDictionary = _assemblyDictionaries[languageToUse];
                
            // Swapping by index keeps the position, which matters because later merged
            // dictionaries win for duplicate keys.
            var index = Application.Current.Resources.MergedDictionaries.IndexOf(ResourceDictionary);
            
            // If the current dictionary isn't merged, nothing changes and ResourceDictionary keeps
            // its old value.
            if (index > -1)
            {
                // Dispatcher.Invoke waits until the UI thread has made the swap, so
                // ResourceDictionary is updated only after it.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Application.Current.Resources.MergedDictionaries[index] = newDictionary;
                });
                ResourceDictionary = newDictionary;
            }
        }

        /// <summary>
        /// Gets our best guses of the correct localized information language.
        /// </summary>
        /// <param name="lang">The language.</param>
        /// <param name="localizedInformationEntries">The localized information entries.</param>
        /// <returns>
        /// The language we are using as localized information entry.
        /// </returns>
        private static string? GetBestLocalizedInformationLanguage(string? lang, Dictionary<string, ResourceDictionary> localizedInformationEntries)
        {
            if (string.IsNullOrWhiteSpace(lang))
                return null;

            if (localizedInformationEntries == null)
                return null;
            
            if (localizedInformationEntries.ContainsKey(lang))
                return lang;

            // de-AT with entries {de, en}: no de-AT key, the split gives de and the recursion
            // returns de; fr with {de, en} has one part and gets en; without an en entry the
            // result is null and no swap happens.
            var languageParts = lang.Split('-');

            if (languageParts.Length > 1)
                return GetBestLocalizedInformationLanguage(languageParts[0], localizedInformationEntries);

            return localizedInformationEntries.ContainsKey("en") ? "en" : null;
        }

    }
}
