/*
 * Holds one assembly's language ResourceDictionary and swaps its strings when a language is
 * chosen. The constructor takes a dictionary whose LanguageMeta names the assembly, and it
 * snapshots that dictionary's string entries as defaults. SetLanguage picks the best match from
 * AvailableLanguages and loads that file. It then builds a new dictionary keyed like the current
 * one, holding translated, default or empty values. Under a shared lock, it replaces the current
 * dictionary both here and in the application's merged dictionaries. GetTranslation and
 * SelectedLanguage read whichever dictionary is current.
 */
namespace LordaNia.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Helper;

    internal class AssemblyLanguage
    {
        public string Name { get; private set; }
        /// <summary>
        /// Fallback values for keys that a chosen language file lacks; they are set only in the
        /// constructor.
        /// </summary>
        private Dictionary<string, string> DefaultEntries { get; set; }

        /// <summary>
        /// Replaced by each successful SetLanguage, but its key set stays the same because every
        /// built dictionary copies the current keys.
        /// </summary>
        internal ResourceDictionary ResourceDictionary { get; private set; }
        /// <summary>
        /// The candidates for SetLanguage; when this list is empty, SetLanguage changes nothing.
        /// </summary>
        internal List<LanguageMeta> AvailableLanguages { get; private set; } = new List<LanguageMeta>();

        /// <summary>
        ///     Returns LanguageMeta of current selected language for this assembly
        /// </summary>
        public LanguageMeta SelectedLanguage
        {
            get
            {
                if (this.ResourceDictionary == null) return null;
                return this.ResourceDictionary.GetLanguageMetaObjectFromLanguageResource();
            }
        }

        public AssemblyLanguage(ResourceDictionary resourceDictionary)
        {
            this.ResourceDictionary = resourceDictionary ?? throw new ArgumentNullException(nameof(resourceDictionary));
            var meta = this.ResourceDictionary.GetLanguageMetaObjectFromLanguageResource();
            // The dictionary must carry a LanguageMeta with an AssemblyName, and that name becomes
            // Name.
            if (string.IsNullOrEmpty(meta.AssemblyName))
                throw new NullReferenceException("LanguageMeta has no AssemblyName in ResourceDictionary " +
                                                 this.ResourceDictionary.Source.AbsoluteUri);

            this.Name = meta.AssemblyName;

            // Taken once from the initial dictionary, so the defaults stay the constructed values
            // even after later language switches.
            this.DefaultEntries = GetDefaultEntries(this.ResourceDictionary);
        }

        public string GetTranslation(string key)
        {
            // A blank or missing key returns string.Empty, as does a dictionary with no more than
            // one entry, such as one holding only the meta. A present key with a non-string value
            // returns null.
            if (!string.IsNullOrWhiteSpace(key) && this.ResourceDictionary != null &&
                this.ResourceDictionary.Count > 1 && this.ResourceDictionary.Contains(key))
                return this.ResourceDictionary[key] as string;

            return string.Empty;
        }


        private static Dictionary<string, string> GetDefaultEntries(ResourceDictionary dictionary)
        {
            var defaultEntries = new Dictionary<string, string>();

            // With one key or none, no defaults are collected.
            if (dictionary.Keys.Count > 1)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (entry.Key.ToString()
                            .EndsWith(".LanguageMeta", StringComparison.InvariantCultureIgnoreCase) ||
                        entry.Key.ToString().Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase))
                    {
                        continue;
                    }

                    // Every non-meta entry must have a string key and a string value, or these
                    // casts throw; the meta entry is skipped above because its value is a
                    // LanguageMeta.
                    defaultEntries.Add((string)entry.Key, (string)entry.Value);
                }
            }

            return defaultEntries;
        }


        public void SetLanguage(string lang)
        {
            if (string.IsNullOrEmpty(lang)) return;
            if (this.ResourceDictionary == null) return;

            // Chooses by a fallback order rather than by exact name only; a null result ends the
            // call without changes.
            var selectedLanguageFile = SelectBestLanguage(this.AvailableLanguages, lang);

            if (selectedLanguageFile == null) return;

            var selectedLanguageFileDictionary = GetSelectedDictionary(selectedLanguageFile);

            // The result keeps this dictionary's keys, so keys that exist only in the language
            // file are not added.
            var buildDictionary = BuildTranslatedDictionary(this.ResourceDictionary, selectedLanguageFile,
                this.DefaultEntries, selectedLanguageFileDictionary);

            if (buildDictionary == null) return;

            // Taken on a lock object owned by Language, so that finding the old dictionary and
            // replacing it happen as one step relative to other code holding the same lock.
            lock (Language.ApplicationCurrentMergeDictionariesLock)
            {
                if (Application.Current != null)
                {
                    // Replacing in place keeps the dictionary's position in MergedDictionaries, so
                    // its precedence among the merged dictionaries is unchanged; if the old
                    // dictionary is not merged, only the field is updated.
                    var index = Application.Current.Resources.MergedDictionaries.IndexOf(this.ResourceDictionary);
                    if (index > -1) Application.Current.Resources.MergedDictionaries[index] = buildDictionary;
                }

                this.ResourceDictionary = buildDictionary;
            }
        }

        /// <param name="list">
        ///     List of languages
        /// </param>
        /// <param name="lang">
        ///     Prefered Language
        /// </param>
        private static LanguageMeta SelectBestLanguage(List<LanguageMeta> list, string lang)
        {
            // The order tried is: exact name, the neutral part, its specific culture, region
            // variants of lang, then en, then any en- variant. Names are compared as
            // CultureInfo.Name values such as de-AT, using case-sensitive ==.
            if (list == null || !(list.Count > 0)) return null;
            if (string.IsNullOrEmpty(lang)) return null;

            //Search for perfect match
            var found = list.Find(p => p.LanguageName == lang);
            if (found != null) return found;

            //handling for 2 letter code after region
            // not working with out this:
            // if user settings are only de, but we only have de-at, de-ch file it will get this or vice versa
            var langParts = lang.Split('-');
            // Only region-qualified names such as de-AT go through these neutral-culture steps.
            if (langParts.Length > 1)
            {
                // For example, lang de-AT with a plain de file returns de here.
                found = list.Find(p => p.LanguageName == langParts[0]);
                if (found != null) return found;
                // For example, lang de-CH with files de-DE and fr finds neither de-CH nor de.
                // CreateSpecificCulture("de") gives de-DE, which is returned.
                found = list.Find(p => p.LanguageName == CultureInfo.CreateSpecificCulture(langParts[0])?.Name);
                if (found != null) return found;
            }

            //Search for variants CH, AT, UK, DE, US, etc
            found = list.Find(p => p.LanguageName.StartsWith(lang + "-"));
            if (found != null) return found;

            //Default last fallback EN
            found = list.Find(p => p.LanguageName == "en");
            if (found != null) return found;

            //Try en variants if en not found
            return list.Find(p => p.LanguageName.StartsWith("en-"));
        }

        /// <summary>
        /// A missing path or a deleted file throws ApplicationException instead of falling back to
        /// another language.
        /// </summary>
        private static ResourceDictionary GetSelectedDictionary(LanguageMeta meta)
        {
            if (meta == null) return null;
            if (string.IsNullOrEmpty(meta.FilePath))
                throw new ApplicationException("The file path is not set for language " + meta.LanguageName + " in " +
                                               meta.AssemblyName);

            if (!File.Exists(meta.FilePath))
                throw new ApplicationException("Language file was removed while program is running");

            var selectedLanguageFileDictionary =
                InternalLanguageHelper.LoadLanguageFilesAsResourceDictionary(meta.FilePath);

            if (selectedLanguageFileDictionary != null)
            {
                var metaObj = selectedLanguageFileDictionary.GetLanguageMetaObjectFromLanguageResource();
                // The parsed meta gets the path it was loaded from, so SelectedLanguage reports
                // FilePath and FileName after the switch.
                if (metaObj != null) metaObj.FilePath = meta.FilePath;
            }

            return selectedLanguageFileDictionary;
        }

        /// <summary>
        /// Example: current keys are LanguageMeta, Ok and Cancel, the de file has only Ok, and the
        /// defaults hold Cancel. The result holds the de meta, Ok from the de file and Cancel from
        /// the defaults. A key found in neither source gets an empty string.
        /// </summary>
        private ResourceDictionary BuildTranslatedDictionary(
            ResourceDictionary referencedDictionary,
            LanguageMeta meta,
            Dictionary<string, string> defaultDictionary,
            ResourceDictionary selectedLanguageFileDictionary)
        {
            if (referencedDictionary == null) return null;
            var builtDictionary = new ResourceDictionary();

            foreach (DictionaryEntry dictionaryEntry in referencedDictionary)
            {
                if (dictionaryEntry.Key.ToString()
                        .EndsWith(".LanguageMeta", StringComparison.InvariantCultureIgnoreCase) ||
                    dictionaryEntry.Key.ToString().Equals("LanguageMeta", StringComparison.InvariantCultureIgnoreCase))
                {
                    // When the file has no meta, a bare meta carrying only the assembly name is
                    // stored, so SelectedLanguage then reports no LanguageName.
                    var addMeta = new LanguageMeta { AssemblyName = meta?.AssemblyName };

                    if (selectedLanguageFileDictionary != null)
                    {
                        var languageMeta = selectedLanguageFileDictionary.GetLanguageMetaObjectFromLanguageResource();
                        if (languageMeta != null) addMeta = languageMeta;
                    }

                    builtDictionary.Add(dictionaryEntry.Key, addMeta);
                    continue;
                }

                //in the language file we have a key with a value -> we add the language file value
                //language is missing key end up with "EN" as value
                var key = (string)dictionaryEntry.Key;
                var value = "";

                //Check if language file value is available use translation
                if (selectedLanguageFileDictionary != null && selectedLanguageFileDictionary.Contains(key))
                {
                    // A file value that is not a string becomes null here.
                    value = selectedLanguageFileDictionary[key] as string;
                }
                else if (defaultDictionary != null &&
                         defaultDictionary.ContainsKey(key)) //Else if default value is available use it
                {
                    value = defaultDictionary[key];
                }

                // Add cannot collide here, since the keys come from enumerating a single
                // dictionary.
                builtDictionary.Add(dictionaryEntry.Key, value);
            }

            return builtDictionary;
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
