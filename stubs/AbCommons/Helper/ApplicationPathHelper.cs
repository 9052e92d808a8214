// Stand-in for the maker's AbCommons.Helper.ApplicationPathHelper: where an application keeps its files.
using System;
using System.IO;
using AbCommons.Models;

namespace AbCommons.Helper
{
    public static class ApplicationPathHelper
    {
        /// <summary>LocalAppData\Company; created when missing.</summary>
        public static string GetCompanyLocalAppDataPath(string companyName)
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName);
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>LocalAppData\Company\Application; created when missing.</summary>
        public static string GetApplicationLocalAppDataPath(string companyName, string appName)
        {
            var path = Path.Combine(GetCompanyLocalAppDataPath(companyName), appName);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetApplicationLocalAppDataPath(AppInformation appInformation) =>
            GetApplicationLocalAppDataPath(appInformation.CompanyName, appInformation.AppName);

        public static string GetApplicationJsonSettingsPath(AppInformation appInformation) =>
            Path.Combine(GetApplicationLocalAppDataPath(appInformation), "Settings.json");

        /// <summary>The folder of the running program.</summary>
        public static string GetApplicationPath() => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>The language files beside the program (read by LordaNia).</summary>
        public static string GetLanguageFolderPath() => Path.Combine(GetApplicationPath(), "Assets", "Languages");

        /// <summary>The translation editor shipped beside the program.</summary>
        public static string GetTranslatorPath() => Path.Combine(GetApplicationPath(), "Translator.exe");
    }
}
