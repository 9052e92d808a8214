/*
 * Keeps a copy of a settings file judged invalid by copying it beside itself under a unique name
 * from PathHelper.GetUniqueFilePath. It never throws. A missing file or any copy error is only
 * logged.
 */
using AbCommons.Helper;
using AbLog.Commons.Interfaces;
using System;
using System.IO;

namespace MinoDor.Helper
{
    public static class SettingsFileBackupHelper
    {
        public static void BackupInvalidSettingsFile(IAbLog log, string settingsPath)
        {
            try
            {
                if (File.Exists(settingsPath))
                {
                    var baseDir = Path.GetDirectoryName(settingsPath);
                    var baseName = Path.GetFileNameWithoutExtension(settingsPath);
                    var extension = Path.GetExtension(settingsPath);

                    // Copy file with unique file name
                    var copyPath = PathHelper.GetUniqueFilePath(baseDir, baseName, extension);
                    // Without overwrite, File.Copy throws if copyPath already exists; that
                    // exception is caught and logged below.
                    File.Copy(settingsPath, copyPath);
                    log?.Info("Created backup of invalid setting file (" + copyPath + ") ");
                }
                else
                {
                    log?.Error("Error while securing invalid settings file: File does not exist (" + settingsPath + ")");
                }
            }
            catch (Exception ex)
            {
                log?.Error("Error while securing invalid settings file (" + settingsPath + ")", ex);
            }
        }
    }
}
