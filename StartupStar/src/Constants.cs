/*
 * Shared string constants: punctuation and separator text, plus key strings named for
 * install-date, first-install and version settings.
 */
namespace StartupStar
{
    internal static class Constants
    {
        public const string Whitespace = " ";
        public const string Comma = ",";
        public const string Colon = ":";
        public const string Semicolon = ";";
        public const string Separator = " - ";

        /// <summary>
        /// Each key's value is its own name prefixed with SettingKey, so all six keys are distinct.
        /// </summary>
        public const string KeyVeryFirstTimeInstallDate = "SettingKeyVeryFirstTimeInstallDate";
        public const string KeyFirstTimeInstallDate = "SettingKeyFirstTimeInstallDate";
        public const string KeyIsFirstTimeInstall = "SettingKeyIsFirstTimeInstall";
        public const string KeyIsVeryFirstTimeInstall = "SettingKeyIsVeryFirstTimeInstall";
        public const string KeyThisMajorVersion = "SettingKeyThisMajorVersion";
        public const string KeyLastTimeVersionYear = "SettingKeyLastTimeVersionYear";
    }
}
