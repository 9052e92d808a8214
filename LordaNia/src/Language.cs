/*
 * Loads the translation dictionaries for the entry assembly (or the loaded assembly named by
 * mainProjectName), for other assemblies whose Language.xaml is merged into the application
 * resources, and for assemblies added later through AddDynamicAssembly, and switches all of them
 * to one language at a time. Init collects the merged dictionaries into _assemblyLanguages,
 * attaches the *.lang files from Assets/Languages to the assembly named in each file's meta, picks
 * a start language, sets the thread culture and raises InitializationFinished. SetLanguage repeats
 * the switch on a pool thread and raises LanguageChanged. Languages and SelectedLanguage come only
 * from the main assembly's entry, so they are empty or null when it has none.
 */
using AbCommons.Helper;
using LordaNia.Helper;
using LordaNia.Model;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace LordaNia
{
    /// <summary>
    /// Represents the <see cref="Language"/> object that allows the dynamic loading of different language
    /// translations at runtime.
    /// </summary>
    public class Language : Interface.ILanguage
    {
        /// <summary>
        /// Entry for the main assembly, also stored in _assemblyLanguages. It stays null when Init
        /// finds no main assembly, no Application.Current or no main Language.xaml.
        /// </summary>
        private AssemblyLanguage _mainAssemblyLanguage = null;

        /// <summary>
        /// Created only when Init finds the main assembly under a running Application;
        /// SetLanguageInternal skips it while null.
        /// </summary>
        private LocalizedAppInformationHelper _localizedAppInformationHelper;
        /// <summary>
        /// Keyed by AssemblyLanguage.Name; adding a name twice throws ArgumentException, so
        /// AddDynamicAssembly checks first. Its Add and the language walk in SetLanguageInternal
        /// lock on this instance.
        /// </summary>
        private readonly Dictionary<string, AssemblyLanguage> _assemblyLanguages = new Dictionary<string, AssemblyLanguage>();
        /// <summary>
        /// Static, so shared by every Language instance in the process; see SetThreadCulture.
        /// </summary>
        private static bool _languageMetadataOverridden;
        private readonly IAbLog _logger;

        #region Events

        /// <summary>
        /// This event is fired if a translation has been loaded
        /// and translated objects should reload there content.
        /// </summary>
        public event LanguageChanged LanguageChanged;
        /// <summary>
        /// Raised at the end of each Init call through ViewHelper.ExecuteOnGuiThread, with the main
        /// assembly's selected language or null.
        /// </summary>
        public event LanguageChanged InitializationFinished;
        #endregion

        #region Properties

        /// <summary>
        /// The list of available language files.
        /// </summary>
        public List<LanguageMeta> Languages
        {
            get
            {
                // Without a main assembly a new empty list is returned on each read, so adding to
                // it changes nothing.
                if (_mainAssemblyLanguage != null)
                    return _mainAssemblyLanguage.AvailableLanguages;
                else
                    return new List<LanguageMeta>();
            }
        }

        /// <summary>
        /// The current selected language.
        /// </summary>
        public LanguageMeta SelectedLanguage
        {
            get
            {
                return _mainAssemblyLanguage?.SelectedLanguage;

            }
        }

        #endregion

        /// <summary>
        /// Class constructor.
        /// </summary>
        public Language(IAbLog logger)
        {
            _logger = logger;
            // Uses the entry assembly and passes no language code.
            Init(null);
        }

        /// <summary>
        /// defaultLanguageCode may be null or unrecognized; Init then falls back to the language
        /// chosen from the system culture.
        /// </summary>
        public Language(string defaultLanguageCode, IAbLog logger, string mainProjectName = null)
        {
            _logger = logger;
            Init(defaultLanguageCode, mainProjectName);
        }

        /// <summary>
        /// The dictionaries and .lang files must be collected before the fallback below, because
        /// GetBestInitialLanguage reads Languages.
        /// </summary>
        public void Init(string language, string mainProjectName = null)
        {
            var mainAssembly = Assembly.GetEntryAssembly();

            if (!String.IsNullOrEmpty(mainProjectName))
            {
                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                // SingleOrDefault throws InvalidOperationException when more than one loaded
                // assembly has this name; when none has, mainAssembly becomes null and nothing is
                // loaded below.
                mainAssembly = assemblies.SingleOrDefault(assembly => assembly.GetName().Name == mainProjectName);
            }

            // Without a WPF Application or a main assembly, Languages stays empty, so
            // GetBestInitialLanguage can only return null.
            if (Application.Current != null && mainAssembly != null)
            {
                _localizedAppInformationHelper = new LocalizedAppInformationHelper();
                _localizedAppInformationHelper.Init(mainAssembly);

                var mainAppLanguageFiles = GetMainAppLanguageDictionary(mainAssembly);
                if (mainAppLanguageFiles != null)
                {
                    // FillAssemblyLanguagesFromReferencedLanguageDictionaries skips the merged
                    // dictionary equal to this entry's ResourceDictionary.
                    _mainAssemblyLanguage = new AssemblyLanguage(mainAppLanguageFiles);
                    _assemblyLanguages.Add(_mainAssemblyLanguage.Name, _mainAssemblyLanguage);
                }

                FillAssemblyLanguagesFromReferencedLanguageDictionaries(_assemblyLanguages, _mainAssemblyLanguage);

                // .lang files are attached only to assemblies already registered above.
                FillAssemblyLanguagesWithLanguageFiles(GetLangDir(), _assemblyLanguages);
            }

            // A code that CultureHelper rejects is replaced by the best match among the main
            // assembly's languages, which may itself be null.
            if (!CultureHelper.IsCultureExist(language))
            {
                language = GetBestInitialLanguage();
            }

            // The XmlLanguage name will be getted from CurrentUICulture, but the DateTimePicker needs CurrentCulture (on Win PCs with WPF)
            SetThreadCulture(language, true);
            // Set the resource dictionaries for the selected language.
            var selectedLanguage = SetLanguageInternal(language);
            OnInitializationFinished(selectedLanguage);
        }

        /// <summary>
        /// For example &lt;base&gt;\Assets\Languages; the directory need not exist, since
        /// FillAssemblyLanguagesWithLanguageFiles checks.
        /// </summary>
        private string GetLangDir()
        {
            var currentDir = AppDomain.CurrentDomain.BaseDirectory;
            var langDir = Path.Combine(currentDir, "Assets", "Languages");
            return langDir;
        }

        /// <summary>
        /// Static and internal, so every instance that locks on it serializes changes to
        /// Application.Current.Resources.MergedDictionaries; here it guards the Add in
        /// AddDynamicAssembly.
        /// </summary>
        internal static readonly object ApplicationCurrentMergeDictionariesLock = new object();

        public void AddDynamicAssembly(Assembly assembly, string languageFileDirectory = null)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            var assemblyName = assembly.GetName().Name;

            var languageResource = new ResourceDictionary { Source = new Uri("pack://application:,,,/" + assemblyName + ";component/Resources/Languages/Language.xaml") };
            LanguageMeta languageMeta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(languageResource);

            // The meta is checked before anything is registered, so an assembly without it leaves
            // nothing behind.
            if (languageMeta == null) throw new KeyNotFoundException("LanguageMeta object not found in referenced ResourceDictionary");

            var assemblyLanguage = new AssemblyLanguage(languageResource);

            // A second call for a registered name returns without loading files or merging the
            // dictionary again.
            if (_assemblyLanguages.ContainsKey(assemblyLanguage.Name))
                return;

            if (String.IsNullOrEmpty(languageFileDirectory) || !Directory.Exists(languageFileDirectory))
                languageFileDirectory = GetLangDir();

            // The one-entry dictionary limits the .lang files to those whose meta names this
            // assembly.
            FillAssemblyLanguagesWithLanguageFiles(languageFileDirectory, new Dictionary<string, AssemblyLanguage>{{assemblyLanguage.Name, assemblyLanguage}});

            // SetLanguage walks the assemblies on a pool thread.
            lock (_assemblyLanguages)
                _assemblyLanguages.Add(assemblyLanguage.Name, assemblyLanguage);

            lock (ApplicationCurrentMergeDictionariesLock)
            {
                // Merging makes this assembly's keys reachable through application resource
                // lookups; skipped without Application.Current.
                Application.Current?.Resources.MergedDictionaries.Add(languageResource);
            }

            // Brings the new assembly in line with the language already chosen; when nothing is
            // selected yet it is left as constructed.
            if (SelectedLanguage != null) assemblyLanguage.SetLanguage(SelectedLanguage.LanguageName);
        }

        /// <summary>
        /// Sets the language that should be used for translation.
        /// </summary>
        /// <param name="lang">A valid <see cref="LanguageMeta"/> object.</param>
        public async Task<LanguageMeta> SetLanguage(LanguageMeta lang)
        {
            // A null meta passes null on, which selects the best initial language.
            return await SetLanguage(lang?.LanguageName);
        }

        /// <summary>
        /// Sets the language that should be used for translation.
        /// </summary>
        /// <param name="lang">The ISO 639-1 shortcut for the language like "de" or "en"</param>
        public async Task<LanguageMeta> SetLanguage(string lang)
        {
            // Runs on a thread-pool thread, so the awaiting caller resumes after the switch, the
            // culture change and the event dispatch.
            return await Task<LanguageMeta>.Factory.StartNew(() =>
            {
                try
                {
                    if (lang == null)
                        lang = GetBestInitialLanguage();

                    // Re-selecting the active language returns at once, applying nothing and
                    // raising no LanguageChanged.
                    if (SelectedLanguage?.LanguageName == lang)
                        return SelectedLanguage;

                    var selectedLanguage = SetLanguageInternal(lang);
                    
                    // isInitProgress is false here, so the FrameworkElement Language metadata
                    // keeps the value set during Init.
                    SetThreadCulture(lang, false);

                    OnLanguageChanged(selectedLanguage);

                    return selectedLanguage;
                }
                catch (TaskCanceledException)
                {
                    // Only cancellation becomes a null result; any other exception faults the
                    // returned task.
                    return null;
                }
            });
        }

        public string GetTranslation(string assemblyName, string key)
        {
            // Blank arguments or an assembly name that was never registered give an empty string.
            if (string.IsNullOrWhiteSpace(assemblyName) || string.IsNullOrWhiteSpace(key) || _assemblyLanguages.Count == 0 || !_assemblyLanguages.ContainsKey(assemblyName))
                return string.Empty;
            return _assemblyLanguages[assemblyName].GetTranslation(key);
        }

        public string GetTranslation(string key)
        {
            if (string.IsNullOrWhiteSpace(key) || _assemblyLanguages.Count == 0)
                return string.Empty;
            // Assemblies are searched in the dictionary's enumeration order and the first
            // non-empty translation wins, so a key defined by several assemblies resolves to
            // whichever comes first.
            foreach (var assemblyLanguage in _assemblyLanguages.Values)
            {
                if (assemblyLanguage == null)
                    continue;
                var translation = assemblyLanguage.GetTranslation(key);
                if (!string.IsNullOrEmpty(translation))
                {
                    return translation;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Is german selected?
        /// </summary>
        public bool IsGermanSelected
        {
            get
            {
                // Prefix test ignoring case: "de", "de-CH" and "DE-AT" all count as German.
                if (SelectedLanguage != null && !string.IsNullOrEmpty(SelectedLanguage.LanguageName) 
                    && SelectedLanguage.LanguageName.StartsWith("de", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

        private void FillAssemblyLanguagesWithLanguageFiles(string langDir, Dictionary<string, AssemblyLanguage> assemblyLanguages)
        {
            if (string.IsNullOrEmpty(langDir))
                return;
             
            if (!Directory.Exists(langDir))
                return;

            // Only the top level of the directory is searched.
            var langFiles = Directory.GetFiles(langDir, "*.lang");

            if (langFiles.Length == 0)
                return;

            foreach (var langFile in langFiles)
            {
                try
                {
                    var languageDictionary = InternalLanguageHelper.LoadLanguageFilesAsResourceDictionary(langFile);

                    // Files that don't load or carry no meta are skipped without logging.
                    if (languageDictionary == null)
                    {
                        continue;
                    }

                    var languageMeta = InternalLanguageHelper.GetLanguageMetaObjectFromLanguageResource(languageDictionary);

                    if (languageMeta == null)
                    {
                        continue;
                    }
                    // LanguageFileWriter.Save later writes to this path.
                    languageMeta.FilePath = langFile;
                   
                    // Files for assemblies not in the given dictionary are ignored; several files
                    // for one assembly are each added.
                    if (assemblyLanguages?.ContainsKey(languageMeta.AssemblyName) == true)
                        assemblyLanguages[languageMeta.AssemblyName].AvailableLanguages.Add(languageMeta);
                }
                catch (Exception ex)
                {
                    // A failing file is logged and the loop goes on with the next one.
                    _logger?.Error($"Error loading language file: {langFile}");
                    _logger?.Error(ex);
                }
            }
        }

        private static void FillAssemblyLanguagesFromReferencedLanguageDictionaries(Dictionary<string, AssemblyLanguage> assemblyLanguages, AssemblyLanguage mainAssemblyLanguage)
        {
            var mergeDictionaries = Application.Current.Resources.MergedDictionaries;
            // Any merged dictionary whose Source ends with /Language.xaml, in any letter case, is
            // taken as an assembly's translation.
            var referencedlanguageDictionaries =
                mergeDictionaries.Where(rd => rd.Source != null && rd.Source.ToString().EndsWith("/Language.xaml", StringComparison.InvariantCultureIgnoreCase)).ToList();
                
            if (referencedlanguageDictionaries.Count > 0)
            {
                foreach (var referencedlanguageDictionary in referencedlanguageDictionaries)
                {
                    //Already loaded main assembly language
                    if(mainAssemblyLanguage != null && mainAssemblyLanguage.ResourceDictionary == referencedlanguageDictionary)
                        continue;

                    var referencedAssemblyLanguage = new AssemblyLanguage(referencedlanguageDictionary);
                    // Two dictionaries with the same AssemblyLanguage.Name make Add throw
                    // ArgumentException, which propagates out of Init.
                    assemblyLanguages.Add(referencedAssemblyLanguage.Name, referencedAssemblyLanguage);
                }
            }
        }

        private static ResourceDictionary? GetMainAppLanguageDictionary(Assembly mainAssembly)
        {
            var mainAssemblyName = mainAssembly.GetName().Name;

            // Exact, case-sensitive match of the full pack URI; a dictionary merged under a
            // differently written URI isn't found and null is returned.
            var mainAppLanguageFiles = Application.Current.Resources.MergedDictionaries.FirstOrDefault(dic => dic.Source != null && dic.Source.ToString() == "pack://application:,,,/" + mainAssemblyName + ";component/Resources/Languages/Language.xaml");
            
            return mainAppLanguageFiles;
        }
        
        private void OnInitializationFinished(LanguageMeta? selectedLanguage)
        {
            if(selectedLanguage != null)
                _logger?.Info($"Language initialization completed. LanguageName: {selectedLanguage.LanguageName}");
            else
                _logger?.Info($"Language initialization completed. \"selectedLanguage\" was null.");
            // Logging happens on the calling thread; the event goes through
            // ViewHelper.ExecuteOnGuiThread and its argument can be null.
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                InitializationFinished?.Invoke(selectedLanguage);
            });
        }

        /// <summary>
        /// Method to raise the <see cref="LanguageChanged"/> event.
        /// </summary>
        private void OnLanguageChanged(LanguageMeta? selectedLanguage)
        {
            if(selectedLanguage != null)
                _logger?.Info($"Language change initiated. LanguageName: {selectedLanguage.LanguageName}");
            else
                _logger?.Info($"Language change initiated. \"selectedLanguage\" was null.");
            // Same pattern as OnInitializationFinished, for every switch that isn't a no-op.
            ViewHelper.ExecuteOnGuiThread(() =>
            {
                LanguageChanged?.Invoke(selectedLanguage);
            });
        }
        
        private void SetThreadCulture(string lang, bool isInitProgress)
        {
            // A null or empty code keeps the current culture, used then only for the metadata
            // override; an unknown name makes new CultureInfo throw CultureNotFoundException.
            var culture = string.IsNullOrEmpty(lang) ? Thread.CurrentThread.CurrentCulture : new CultureInfo(lang);
            // The DatePicker honors CurrentCulture, not the Language property, so both are set
            if (!string.IsNullOrEmpty(lang))
            {
                // The assignments run inside the delegate, so they affect whichever thread
                // ViewHelper.ExecuteOnGuiThread runs it on.
                ViewHelper.ExecuteOnGuiThread(() =>
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    // Language inherits down the element tree, so setting it on the main window
                    // reaches its children; after Init this is the only path, as the metadata is
                    // overridden only then.
                    if (Application.Current?.MainWindow != null)
                        Application.Current.MainWindow.Language = XmlLanguage.GetLanguage(culture.IetfLanguageTag);
                });
            }
            // Metadata can be overridden once per type and process, so a second Language or Init
            // leaves it as the first one set it.
            if (isInitProgress && !_languageMetadataOverridden)
            {
                // The first Init in the process fixes this default for all later elements.
                _languageMetadataOverridden = true;
                // This needs to be done to make the DatePicker and the DateTimePicker work correctly
                FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
                // Run is a content element, not a FrameworkElement, so it needs its own override
                // to get the same default.
                FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(System.Windows.Documents.Run),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
            }
        }


        /// <summary>
        /// Sets the language that should be used for translation internally without raising the
        /// <see cref="Language.LanguageChanged"/> event.
        /// </summary>
        /// <param name="lang">The ISO 639-1 shortcut for the language like "de" or "en"</param>
        private LanguageMeta SetLanguageInternal(string lang)
        {
            // Handle localization of the app information of the main assembly
            _localizedAppInformationHelper?.SetLocalizedInformationLanguage(lang);
            // Locks the same instance as AddDynamicAssembly's Add, so an assembly added meanwhile
            // is either switched here or switched by its own SetLanguage call.
            lock (_assemblyLanguages)
            {
                foreach(var assemblyLanguage in _assemblyLanguages.Values)
                {
                    assemblyLanguage.SetLanguage(lang);
                }
            }

            // The main assembly's selection after the switch, or null without a main assembly.
            return SelectedLanguage;
        }
        

        private string GetBestInitialLanguage()
        {
            var currentCulture = CultureInfo.CurrentCulture;

            var availableLanguages = Languages;

            if (availableLanguages != null && availableLanguages.Count > 0)
            {
                // Exact name first; for culture de-AT with languages [de-DE, en] nothing named
                // de-AT exists.
                var foundLanguage = availableLanguages.Find(p => p.LanguageName == currentCulture.Name);

                if (foundLanguage == null)
                {
                    var langParts = currentCulture.Name.Split('-');
                    _logger?.Info($"Guessing best translation for: {currentCulture.Name}");

                    if (langParts.Length > 0)
                    {
                        // Then the neutral part alone, here "de", which is also absent.
                        foundLanguage = availableLanguages.Find(p => p.LanguageName == langParts[0]);

                        if (foundLanguage == null)
                        {
                            // Then the specific culture .NET pairs with it:
                            // CreateSpecificCulture("de") gives de-DE, which matches.
                            var specificLang = CultureInfo.CreateSpecificCulture(langParts[0])?.Name;
                            foundLanguage = availableLanguages.Find(p => p.LanguageName.Equals(specificLang));
                        }
                    }

                    // With no match for the language, English is tried: plain en, then en-US or
                    // en-GB; fr-FR with [de, en] ends at en.
                    if (foundLanguage == null)
                        foundLanguage = availableLanguages.Find(p => p.LanguageName.Equals("en", StringComparison.OrdinalIgnoreCase));

                    if (foundLanguage == null)
                        foundLanguage = availableLanguages.Find(p => p.LanguageName.Equals("en-US", StringComparison.OrdinalIgnoreCase)
                                           || p.LanguageName.Equals("en-GB", StringComparison.OrdinalIgnoreCase));
                }

                if (foundLanguage == null)
                {
                    _logger?.Info("No suitable translation has been found.");
                    // Null lets the caller go on without a selection; Init then passes null into
                    // SetThreadCulture.
                    return null;
                }

                _logger?.Info($"Using following language: {foundLanguage.LanguageName}");
                return foundLanguage.LanguageName;
            }
            
            _logger?.Info("No suitable translation has been found.");
            return null;
        }
    }
}
