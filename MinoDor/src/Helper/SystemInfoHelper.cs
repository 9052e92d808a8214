using AbCommons.Helper;
using AbCommons.Models;
using AbLog.Commons.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MinoDor.Helper
{
    /// <summary>
    /// Bundles crash-related event log entries, an msinfo32 report and the app's log files into one
    /// zip for support.
    /// </summary>
    public class SystemInfoHelper
    {
        /// <summary>
        /// Writes system information and logs to a zip file
        /// </summary>
        /// <param name="path"></param>
        /// <returns>True on success</returns>
        public static async Task<bool> WriteSysInfoToFile(string path, AppInformation appInfo, IAbLog logger, List<string> additionalFiles)
        {
            return await Task.Factory.StartNew(() =>
            {
                try
                {
                    // Collect files to zip
                    List<string> filesToZip = new List<string>();

                    // Write event log to temp directory
                    try
                    {
                        // The event log and msinfo32 share one try block, so an event log failure
                        // also skips msinfo32. Either failure is only logged, and the zip is still
                        // built.
                        string eventLogFilePath = WriteEventLogToFile();
                        if (File.Exists(eventLogFilePath))
                        {
                            filesToZip.Add(eventLogFilePath);
                        }
                        else
                        {
                            throw new ApplicationException("Eventlog file has not been added to system information");
                        }

                        // Write msinfo32 to temp directory
                        string sysInfoFile = WriteMsInfo32ToFile();
                        if (File.Exists(sysInfoFile))
                        {
                            filesToZip.Add(sysInfoFile);
                        }
                        else
                        {
                            throw new ApplicationException("MsInfo32 file has not been added to system information");
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex);
                    }

                    // Write log file(s) to temp directory
                    string logsDirectory = ApplicationPathHelper.GetApplicationLocalAppDataPath(appInfo);
                    try
                    {
                        // Unlock is called before reading the log files and Lock is called in
                        // finally. Log files are read only when unlocking succeeded or no logger
                        // exists.
                        logger?.Unlock();

                        if (logger == null || logger.IsUnlocked)
                        {
                            // Add log files to zip file => in case there ever exists more than one log file => list is needed
                            var logFiles = Directory.GetFiles(logsDirectory, "*.log").ToList();
                            logFiles.AddRange(Directory.GetFiles(logsDirectory, "*.json"));
                            if (logFiles.Count > 0)
                            {
                                foreach (var logFile in logFiles)
                                {
                                    var logFileName = Path.GetFileName(logFile);
                                    if (!string.IsNullOrWhiteSpace(logFileName))
                                    {
                                        // Copies go to the temp folder under the same name.
                                        // ZipFiles deletes them after adding them, so stale copies
                                        // are removed first.
                                        string tempFilePath = Path.Combine(Path.GetTempPath(), logFileName);
                                        if (File.Exists(tempFilePath))
                                        {
                                            File.Delete(tempFilePath);
                                        }
                                        File.Copy(logFile, tempFilePath);
                                        filesToZip.Add(tempFilePath);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Like the event log, missing log files are only logged.
                        logger?.Error(ex);
                    }
                    finally
                    {
                        if (logger != null && logger.IsUnlocked)
                        {
                            logger.Lock();
                        }
                    }

                    // Create zip
                    try
                    {
                        // Entry names are file names only, so two sources with the same name make
                        // this throw, and it returns false.
                        return SystemInfoHelper.ZipFiles(path, filesToZip, additionalFiles);
                    }
                    catch (Exception ex)
                    {
                        logger?.Error(ex);
                        return false;
                    }
                }
                catch (TaskCanceledException)
                {
                    return false;
                }
            });
        }

        private static string WriteEventLogToFile()
        {
            // Write event logs 1000 and 1026
            string pathType = "Application";
            // Only Application log events with IDs 1000 and 1026 are exported.
            string query = "<QueryList><Query Id=\"0\" Path = \"Application\"><Select Path=\"Application\">*[System[(EventID=1000 or EventID=1026)]]</Select></Query></QueryList>";

            // File does not get overwritten => delete it first
            string tempEventLogFilePath = Path.Combine(Path.GetTempPath(), "EventLog.evtx");
            if (File.Exists(tempEventLogFilePath))
            {
                File.Delete(tempEventLogFilePath);
            }

            try
            {
                // The export will not overwrite an existing file, which is why the earlier delete
                // is needed.
                EventLogSession.GlobalSession.ExportLogAndMessages(pathType, PathType.LogName, query, tempEventLogFilePath, true, CultureInfo.InvariantCulture);
            }
            catch (EventLogException ex)
            {
                // 267: The directory name is invalid
                if (!new Win32Exception(267).Message.Equals(ex.Message))
                {
                    throw;
                }
            }

            return tempEventLogFilePath;
        }

        private static bool ZipFiles(string destinationPath, List<string> filesToZip, List<string> additionalFiles)
        {
            // With nothing collected, no zip is created and the result is false.
            if (filesToZip != null && (filesToZip.Count > 0 || additionalFiles?.Count > 0))
            {
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }
                else
                {
                    string folder = Path.GetDirectoryName(destinationPath);
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }

                using (ZipArchive zipArchive = ZipFile.Open(destinationPath, ZipArchiveMode.Create))
                {
                    foreach (string file in filesToZip)
                    {
                        if (File.Exists(file))
                        {
                            // Keep in mind that it is not possible to add items with the same name to a zip file
                            // => Throws an ArgumentException: "An entry with the same name already exists."
                            zipArchive.CreateEntryFromFile(file, Path.GetFileName(file));
                            // Removes the temp copies. This means paths given in filesToZip are
                            // consumed by this method.
                            File.Delete(file);
                        }
                    }

                    // Add additional files to zip
                    if (additionalFiles != null)
                    {
                        // Additional files are added but never deleted.
                        foreach (var file in additionalFiles)
                        {
                            if (File.Exists(file))
                            {
                                // Keep in mind that it is not possible to add items with the same name to a zip file
                                // => Throws an ArgumentException: "An entry with the same name already exists."
                                zipArchive.CreateEntryFromFile(file, Path.GetFileName(file));
                            }
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            return File.Exists(destinationPath);
        }

        private static string WriteMsInfo32ToFile()
        {
            string executableFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msinfo32.exe");
            if (!string.IsNullOrEmpty(executableFile) && File.Exists(executableFile))
            {
                // This file will be written to a temp file and will be deleted after it has been added to a zip file
                string nfoFile = Path.Combine(Path.GetTempPath(), "SystemInformation.nfo");
                if (File.Exists(nfoFile))
                {
                    File.Delete(nfoFile);
                }

                Process p;
                p = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = executableFile,
                        Arguments = "/nfo \"" + nfoFile + "\"",
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    },
                };
                p.Start();

                string error = null;
                // Both streams are drained on separate threads so that a full pipe buffer cannot
                // block msinfo32 before it exits.
                Thread errorReader = new Thread(delegate ()
                {
                    error = p.StandardError.ReadToEnd();
                });
                errorReader.Start();

                string output = null;
                Thread outputReader = new Thread(delegate ()
                {
                    output = p.StandardOutput.ReadToEnd();
                });
                outputReader.Start();

                int exitCode = -1;

                p.WaitForExit();
                exitCode = p.ExitCode;

                // Joined after the exit so the captured stderr text is complete before it is used.
                outputReader.Join();

                errorReader.Join();

                p.Close();

                // Check exit code after writing msinfo32 file on disk
                if (exitCode == 0)
                {
                    return nfoFile;
                }
                else if (!string.IsNullOrWhiteSpace(error))
                {
                    throw new ApplicationException(error);
                }
                else
                {
                    throw new ApplicationException("MsInfo32 ExitCode != 0");
                }
            }
            else
            {
                throw new FileNotFoundException("MSInfo32.exe was not found at " + executableFile);
            }
        }
    }
}
