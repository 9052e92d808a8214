/*
 * Stores one class instance as UTF-8 JSON in a single entry of a new zip archive, optionally
 * password-protected, and reads it back by finding that entry by name. Both directions use UTF-8
 * JSON, so output from the writer can be read by the reader. Neither method throws: writing
 * reports failure as false and reading as null.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace PrinoTia.Model.Helper
{
    public static class ZippedJsonSerializationHelper
    {
        public static bool SerializeToFileInZip<T>(T obj, string entryName, string zipFilePath, string password = null)
            where T : class
        {
            try
            {
                // The object is serialized to bytes before the file is opened, so a serialization
                // error leaves an existing archive untouched.
                using (var memstream = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj))))
                {
                    // FileMode.Create replaces any existing archive, so the file ends up holding
                    // only this one entry.
                    using (var zipFilestream = new FileStream(zipFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        using (var zipOutstream = new ZipOutputStream(zipFilestream))
                        {
                            // A null, empty or whitespace password writes an unencrypted entry.
                            if (!string.IsNullOrWhiteSpace(password))
                                zipOutstream.Password = password;
                            
                            var zipEntry = new ZipEntry(entryName)
                            {
                                DateTime = DateTime.Now
                            };
                            zipOutstream.PutNextEntry(zipEntry);
                            memstream.WriteTo(zipOutstream);
                            zipOutstream.CloseEntry();
                            // Finish writes the archive's central directory after the entry is
                            // closed; without it the zip cannot be read.
                            zipOutstream.Finish();
                            zipOutstream.Close();
                            zipFilestream.Close();
                            memstream.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including file access errors, returns false instead of
                // propagating.
                return false;
            }
            return true;
        }
        public static T DeserializeFromFileInZip<T>(string name, string zip, string password = null)
            where T : class
        {
            // A missing archive or a blank entry name returns null without opening anything.
            if (!File.Exists(zip))
                return default(T);
            if (string.IsNullOrWhiteSpace(name))
                return default(T);
            
            try
            {
                using (var zipFilestream = new FileStream(zip, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var zipFile = new ZipFile(zipFilestream))
                    {
                        using (var memstream = new MemoryStream())
                        {
                            if (!string.IsNullOrWhiteSpace(password))
                                zipFile.Password = password;
                            foreach (ZipEntry zipEntry in zipFile)
                            {
                                // Directory entries are skipped, and names must match exactly and
                                // case-sensitively, including any folder path.
                                if (!zipEntry.IsFile || !string.Equals(name, zipEntry.Name)) continue;
                                zipFile.GetInputStream(zipEntry).CopyTo(memstream);
                                // The first matching entry wins.
                                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(memstream.ToArray()));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A wrong password, a corrupt archive or invalid JSON all yield null, the same
                // result as when no entry matches.
                return default(T);
            }
            return default(T);
        }
    }
}
