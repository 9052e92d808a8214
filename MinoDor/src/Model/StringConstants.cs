/*
 * Fixed file and folder names used when backing up, exporting and importing settings, and for the
 * system information archive.
 */
namespace MinoDor.Model;

public class StringConstants
{
    public const string PreviousSettingsBackupFileName = "SettingsBackup.zip";
    public const string ExportSettingsFileName = "Settings.zip";
    public const string ExportSettingsMetaDataFileName = "SettingsMetaData.json";
    public const string SystemInformationFileName = "SystemInformation.zip";
    public const string ImportedSettingsFolderName = "SettingsImport";
}
