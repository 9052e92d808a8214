namespace StartupStar.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using StartupStar.Helper;
    using StartupStar.Model;

    /// <summary>
    /// Records every change of an entry (BackupAutostartEntries.json) and undoes the changes made
    /// since a date: each record says what restores the state before it, create the entry or
    /// delete it.
    /// </summary>
    internal static class BackupController
    {
        private static readonly object _lock = new object();

        private static List<BackupAutostartEntry> Read() =>
            JSONHelper.ReadFromJsonFile<List<BackupAutostartEntry>>(StringConstants.BackupAutostartEntriesFileName) ?? new List<BackupAutostartEntry>();

        public static void AddEntryToBackUp(BackupAutostartEntry entry)
        {
            lock (_lock)
            {
                var entries = Read();
                entries.Add(entry);
                JSONHelper.WriteToJsonFile(StringConstants.BackupAutostartEntriesFileName, entries);
            }
        }

        /// <returns>The days on which changes were recorded, oldest first.</returns>
        public static List<DateTime> GeTimes()
        {
            lock (_lock)
                return Read().Select(e => e.CreateTime.Date).Distinct().OrderBy(d => d).ToList();
        }

        public static int GetCountSince(DateTime since)
        {
            lock (_lock)
                return Read().Count(e => e.CreateTime >= since);
        }

        /// <summary>
        /// Undoes the changes recorded since the time, newest first, and forgets their records.
        /// A record that cannot be replayed is skipped.
        /// </summary>
        public static void RecoverSince(DateTime since)
        {
            lock (_lock)
            {
                var entries = Read();
                foreach (var backup in entries.Where(e => e.CreateTime >= since).OrderByDescending(e => e.CreateTime).ToList())
                {
                    try
                    {
                        var entry = backup.AutostartEntry();
                        FirewallController.IgnoreForBackup.Add(entry);
                        if (backup.ToDo == BackupAutostartEntry.ToDoEnum.CREATE)
                            entry.Create();
                        else
                            entry.Delete();
                    }
                    catch (Exception)
                    {
                    }
                    entries.Remove(backup);
                }
                JSONHelper.WriteToJsonFile(StringConstants.BackupAutostartEntriesFileName, entries);
            }
        }
    }
}
