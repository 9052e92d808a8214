/*
 * Moves application settings in and out of a zip archive. Export gathers chosen root files and
 * folders from the app's local data path. ZipFiles then writes them after a
 * "SettingsMetaData.json" entry that holds the app id and version. On import, CheckMetadata reads
 * only that entry. ExtractZipFile unpacks every other entry, and ReplaceSettings copies a folder
 * tree over the target with overwrite. CleanUpAfterImport removes the "SettingsImport" folder and
 * "SettingsBackup.zip" from the settings path. Folder entries use Path.DirectorySeparatorChar both
 * when written and when recognised on extraction.
 */
using AbCommons.Helper;
using AbCommons.Models;
using MinoDor.Model;
using MinoDor.Model.Enums;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace MinoDor.Helper
{
    public class SettingsExportImportHelper
    {
        /// <summary>
        /// Runs the whole export on a separate task. Any exception is logged and turned into false,
        /// so callers never see a throw.
        /// </summary>
        public static async Task<bool> CreateZip(IAbLog log, AppInformation appInformation, SettingsExportImportConfiguration configuration, string zipFullPath)
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    var settingsPath = ApplicationPathHelper.GetApplicationLocalAppDataPath(appInformation);
                    // Only files directly in the settings folder count here, and only those whose
                    // bare name is listed in configuration.Files. Subfolders come from
                    // GetFilesFromFolders.
                    var filesToZip = Directory.GetFiles(settingsPath).Where(a => configuration.Files.Contains(Path.GetFileName(a))).ToList();
                    var folderItems = GetFilesFromFolders(configuration.Folders, settingsPath);
                    log?.Info($"{filesToZip.Count} files for settings export are detected and {folderItems.Count} folders in path '{settingsPath}'");
                    return ZipFiles(appInformation, zipFullPath, filesToZip, folderItems, configuration.Folders?.Keys.ToList());
                }
                catch (Exception ex)
                {
                    log?.Error("Error while exporting settings", ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// Results: FileMissing if the metadata entry is absent, WrongAppId, InvalidVersion, or
        /// Success. Any exception, such as an unreadable archive, invalid JSON or a null
        /// deserialisation, is logged and gives Unknown.
        /// </summary>
        public static MetaDataCheckResult CheckMetadata(IAbLog log, AppInformation appInformation, VersionCompatibility versionCompatibility, Func<VersionCompatibility, double, double, bool> checkVersionCompatibility, string zipFilePath)
        {
            try
            {
                // Open the ZIP archive
                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    // Find the metadata file in the ZIP archive
                    ZipArchiveEntry metadataEntry = archive.Entries.FirstOrDefault(a => a.FullName.Equals("SettingsMetaData.json"));
                    if (metadataEntry == null)
                    {
                        log?.Error("Error while checking metadata file: Missing metadata file");
                        return MetaDataCheckResult.FileMissing;
                    }
                    else
                    {
                        // Extract the metadata file and read the contents
                        string tempFilePath = Path.Combine(Path.GetTempPath(), "SettingsMetaData.json");
                        // The entry is copied to a fixed temp file name and overwritten each time,
                        // then read back as text.
                        metadataEntry.ExtractToFile(tempFilePath, true);
                        string content = File.ReadAllText(tempFilePath);

                        // Deserialize the metadata and return the model object
                        var metadata = JsonSerializer.Deserialize<SettingsExportMetaData>(content);

                        if (metadata.AppId != appInformation.AppId)
                        {
                            log?.Error("Error while checking metadata file: Wrong App ID found");
                            return MetaDataCheckResult.WrongAppId;
                        }

                        // The caller's delegate decides compatibility. It receives the archive's
                        // version second and the running app's version third.
                        if (!checkVersionCompatibility(versionCompatibility, metadata.Version, appInformation.Version))
                        {
                            log?.Error("Error while checking metadata file: Version does not match");
                            return MetaDataCheckResult.InvalidVersion;
                        }

                        return MetaDataCheckResult.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                log?.Error("Error while checking metadata file", ex);
            }

            return MetaDataCheckResult.Unknown;
        }

        public static bool ExtractZipFile(IAbLog log, AppInformation appInformation, string zipFilePath, string targetFolder)
        {
            try
            {
                // Open the ZIP archive
                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    // An empty target extracts relative to the current directory. The trailing
                    // separator keeps a prefix check against "C:\target" from also accepting
                    // "C:\target2".
                    string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(targetFolder) ? "." : targetFolder);
                    if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        baseFolder += Path.DirectorySeparatorChar;
                    }

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Ignore settings meta data file
                        if (entry.FullName.Equals("SettingsMetaData.json"))
                        {
                            // The metadata entry is used only by CheckMetadata and must not land
                            // among the settings.
                            continue;
                        }

                        // Construct the full path for the extracted file
                        string destinationPath = Path.GetFullPath(Path.Combine(baseFolder, entry.FullName));
                        // An entry that resolves outside baseFolder, for example through "..",
                        // throws. The catch below returns false, and entries extracted before it
                        // stay on disk.
                        if (!destinationPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new InvalidDataException($"ZIP entry '{entry.FullName}' is outside of the target folder");
                        }

                        // Create directories if needed
                        if (entry.FullName.EndsWith($"{Path.DirectorySeparatorChar}"))
                        {
                            Directory.CreateDirectory(destinationPath);
                        }
                        else
                        {
                            // Create the directory structure for the file if needed
                            if (!Directory.Exists(Path.GetDirectoryName(destinationPath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                            }

                            // Extract the file to the destination folder
                            if (File.Exists(destinationPath))
                            {
                                // Deleted first because ExtractToFile without the overwrite flag
                                // throws when the file exists.
                                File.Delete(destinationPath);
                            }
                            entry.ExtractToFile(destinationPath);
                        }
                    }
                }

                log?.Info("Finished extracting ZIP file");
                return true;
            }
            catch (Exception ex)
            {
                log?.Error("Error while extracting ZIP file", ex);
                return false;
            }
        }

        /// <summary>
        /// Replace settings
        /// </summary>
        /// <param name="sourceDirectory"></param>
        /// <param name="targetDirectory"></param>
        public static void ReplaceSettings(string sourceDirectory, string targetDirectory)
        {
            // Create the target directory if it doesn't exist
            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            // Copy all files from source to target
            string[] files = Directory.GetFiles(sourceDirectory);
            foreach (string file in files)
            {
                string destFile = Path.Combine(targetDirectory, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            // Recursively replace directories from source to target
            string[] directories = Directory.GetDirectories(sourceDirectory);
            foreach (string subdir in directories)
            {
                string destSubdir = Path.Combine(targetDirectory, Path.GetFileName(subdir));
                ReplaceSettings(subdir, destSubdir);
            }
        }

        /// <summary>
        /// Deletes temp import path and backup zip
        /// </summary>
        /// <param name="settingsPath"></param>
        public static void CleanUpAfterImport(string settingsPath)
        {
            string tempPath = Path.Combine(settingsPath, "SettingsImport");
            if (Directory.Exists(tempPath))
            {
                Directory.Delete(tempPath, true);
            }

            string backupFilePath = Path.Combine(settingsPath, "SettingsBackup.zip");
            if (File.Exists(backupFilePath))
            {
                File.Delete(backupFilePath);
            }
        }

        /// <summary>
        /// Folder example: a folder key "Profiles" with an empty filter can yield the keys
        /// "Profiles" and "Profiles\Old". "Profiles\Old" is not among the configured keys, so an
        /// explicit "Profiles\Old\" folder entry is written first. Each file is then stored under
        /// its key prefix. Files that vanished since collection are skipped.
        /// </summary>
        private static bool ZipFiles(AppInformation appInformation, string zipFullPath, List<string> filesToZip, Dictionary<string, List<string>> folderItems, List<string> settingFolderKeys)
        {
            using (FileStream fs = new FileStream(zipFullPath, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                // Written first, and its stream is closed before any other entry is created,
                // because Create mode allows only one open entry stream at a time.
                AddSettingsExportMetaData(appInformation, archive);

                foreach (string file in filesToZip)
                {
                    if (File.Exists(file))
                    {
                        archive.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                }

                // Null means the configuration has no Folders. GetFilesFromFolders then also
                // returned nothing.
                if (settingFolderKeys != null)
                {
                    foreach (var entry in folderItems)
                    {
                        string folderKey = settingFolderKeys.FirstOrDefault(a => a == entry.Key);
                        if (folderKey == null)
                        {
                            folderKey = entry.Key;
                            archive.CreateEntry($"{folderKey}{Path.DirectorySeparatorChar}");
                        }

                        // Determine whether folderKey is a sub-folder or a first-level folder
                        string[] folderParts = folderKey.Split(Path.DirectorySeparatorChar);
                        if (folderParts.Count() == 1)
                        {
                            // Case: First-level folder
                            if (entry.Value != null)
                            {
                                foreach (string file in entry.Value)
                                {
                                    string subDirPath = $"{folderKey}{Path.DirectorySeparatorChar}";
                                    if (File.Exists(file))
                                    {
                                        string entryPath = Path.Combine(subDirPath, Path.GetFileName(file));
                                        archive.CreateEntryFromFile(file, entryPath);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Case: Sub-folder => Create all files in there
                            foreach (string file in entry.Value)
                            {
                                string subDirPath = $"{folderKey}{Path.DirectorySeparatorChar}";
                                if (File.Exists(file))
                                {
                                    string entryPath = Path.Combine(subDirPath, Path.GetFileName(file));
                                    archive.CreateEntryFromFile(file, entryPath);
                                }
                            }
                        }
                    }
                }
            }
            // Checked after both usings have disposed, so the archive has been flushed to disk.
            return File.Exists(zipFullPath);
        }

        private static void AddSettingsExportMetaData(AppInformation appInfo, ZipArchive archive)
        {
            // Create settings export meta data file
            var metaData = new SettingsExportMetaData(appInfo.Version, appInfo.AppId);
            var json = JsonSerializer.Serialize(metaData);
            using (var writer = new StreamWriter(archive.CreateEntry("SettingsMetaData.json").Open()))
                writer.Write(json);
        }

        /// <summary>
        /// Processes files from a folder including sub-folders (including sub-sub-folders etc.)
        /// </summary>
        private static void ProcessDirectory(string folderPath, string folderName, List<string> fileList, Dictionary<string, List<string>> result)
        {
            List<string> unwrappedFiles;
            if (fileList == null || fileList.Count == 0)
            {
                // Add found files without filter
                unwrappedFiles = Directory.GetFiles(folderPath).ToList();

                // A multi-level folder name such as "A\B" is passed as the key so nested keys
                // extend it. A single-level name lets AddToResult derive the key from the folder's
                // own name.
                AddToResult(folderPath, "", folderName.Contains(Path.DirectorySeparatorChar) ? folderName : null, result);
            }
            else
            {
                // Filter files
                var dirFiles = Directory.GetFiles(folderPath);
                unwrappedFiles = dirFiles.Where(file => fileList.Contains(Path.GetFileName(file))).ToList();
            }

            result[folderName] = unwrappedFiles;
        }

        /// <summary>
        /// Keys are relative paths built by joining the parent key and the folder name. For
        /// example, "Profiles" plus child "Old" gives "Profiles\Old", which the recursion then
        /// extends further.
        /// </summary>
        private static void AddToResult(string folderPath, string relativePath, string name, Dictionary<string, List<string>> result)
        {
            List<string> unwrappedFiles = Directory.GetFiles(folderPath).ToList();
            var resultKey = string.IsNullOrEmpty(name) ?
                string.IsNullOrEmpty(relativePath) ? Path.GetFileName(folderPath) : $"{relativePath}{Path.DirectorySeparatorChar}{Path.GetFileName(folderPath)}"
                :
                name;

            result[resultKey] = unwrappedFiles;
            var subDirs = Directory.GetDirectories(folderPath);
            foreach (var subdir in subDirs)
            {
                AddToResult(subdir, resultKey, null, result);
            }
        }

        /// <summary>
        /// Configured folders that do not exist under rootPath are silently skipped.
        /// </summary>
        private static Dictionary<string, List<string>> GetFilesFromFolders(Dictionary<string, List<string>> settingFolderDict, string rootPath)
        {
            var result = new Dictionary<string, List<string>>();

            if (settingFolderDict == null)
            {
                return result;
            }

            foreach (var kvp in settingFolderDict)
            {
                string folderName = kvp.Key;
                List<string> fileList = kvp.Value;
                string folderPath = Path.Combine(rootPath, folderName);

                if (Directory.Exists(folderPath))
                {
                    ProcessDirectory(folderPath, folderName, fileList, result);
                }
            }

            return result;
        }
    }
}
