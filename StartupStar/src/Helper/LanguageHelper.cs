/*
 * Fetches a translated string whose key is given a "StartupStar." prefix, and returns an empty
 * string when there is no translation. For example, "Close" looks up "StartupStar.Close".
 */
namespace StartupStar.Helper
{
    using MinoDor;

    internal class LanguageHelper
    {
        public static string GetString(string nameOfString)
        {
            return AbstractApplication.Language.GetTranslation("StartupStar." + nameOfString) ?? string.Empty;
        }
    }
}
