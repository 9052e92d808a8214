namespace LordaNia.Interface
{
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;
    using Model;

    /// <summary>
    /// Entry point of the localization: finding languages, switching them and looking up texts.
    /// </summary>
    public interface ILanguage
    {
        /// <summary>
        ///     Returns a list of found languages
        /// </summary>
        List<LanguageMeta> Languages { get; }

        /// <summary>
        ///     Returns the currently selected LanguageMeta
        /// </summary>
        LanguageMeta SelectedLanguage { get; }

        /// <summary>
        ///     Returns true if the selected language is German
        /// </summary>
        bool IsGermanSelected { get; }

        /// <summary>
        ///     Fires after the localization finished
        /// </summary>
        event LanguageChanged LanguageChanged;

        /// <summary>
        ///     Fires when initialization finishes
        /// </summary>
        event LanguageChanged InitializationFinished;

        /// <param name="language">
        ///     Fallback language if no config is found
        /// </param>
        /// <param name="mainProjectName">
        ///     The Name of the main executed project
        /// </param>
        /// <remarks>
        ///     the mainProjectName should only be set for testing environments start due to a different domain
        /// </remarks>
        void Init(string language, string mainProjectName = null);

        /// <summary>
        ///     All Localized .Net Assemblies referenced subsequent Assemblies at runtime are sanned for LocalizedInformation
        ///     <remarks>
        ///         "added assembly will be added to the language availale language collection"
        ///     </remarks>
        /// </summary>
        void AddDynamicAssembly(Assembly assembly, string languageFileDirectory = null);

        /// <summary>
        ///     changes the current culture
        /// </summary>
        /// <param name="lang">The LanguageMeta object of the language</param>
        Task<LanguageMeta> SetLanguage(LanguageMeta lang);

        /// <summary>
        ///     Sets the application language to lang if it was found in the loaded AssemblyLanguage object.
        /// </summary>
        /// <param name="lang">
        ///     The name of the language (ex "DE-EN")
        /// </param>
        Task<LanguageMeta> SetLanguage(string lang);

        /// <summary>
        ///     Returns the translation of a given key to the given language (likely the selected language, but can also be used
        ///     for fixed languages) -> if it was not found, the default translation (most likely English)
        /// </summary>
        string GetTranslation(string assemblyName, string key);

        /// <summary>
        ///     Returns the translation of a given key for the currently selected language retrieved from the calling main
        ///     Assembly
        /// </summary>
        string GetTranslation(string key);
    }
}
