/*
 * Keeps a log of backup items in an XML file. The constructor loads the file or starts empty, and
 * can drop items older than 30 days and save at once. Backup appends an item and saves. SaveToFile
 * first copies the current file to a side file, then writes the new XML, and puts the side copy
 * back if the write fails. The query methods filter a snapshot of the list by date.
 */
using AbCommons.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;

namespace StartupStarLogic.Backup
{
    public class BackupLogic
    {
        private string file = null;
        private BackupContainer backups = null;
        private readonly ILog logger = null;

        /// <summary>
        /// If reading fails, the error is logged and backups stays null; BackupItems later supplies
        /// an empty container.
        /// </summary>
        public BackupLogic(string backupFile, bool deleteBackups30days, ILog logger)
        {
            this.logger = logger;
            file = backupFile;

            if (!File.Exists(file))
                backups = new BackupContainer();
            else
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(BackupContainer));
                    TextReader reader = new StreamReader(backupFile);
                    var obj = serializer.Deserialize(reader);
                    reader.Close();
                    if (obj != null)
                        backups = (BackupContainer)obj;
                }
                catch (Exception ex)
                {
                    if (this.logger != null)
                        this.logger.Error(ex);
                }
            }

            if (deleteBackups30days && BackupItems != null && BackupItems.Count > 0)
            {
                var newBackupList = new ThreadSafeObservableCollection<BackupItem>();
                var d = DateTime.Now;
                // Each item's date is cut to midnight and compared with a cutoff that keeps the
                // current time. With now at 14:00, an item made at 20:00 exactly 30 days ago is
                // dropped, because that day's midnight is before the 14:00 cutoff. An item from 29
                // days ago is kept, whatever its hour.
                var moreThan30Days = d.AddDays(-30);
                foreach (var item in BackupItems)
                {
                    if (item.Date.Date > moreThan30Days)
                        newBackupList.Add(item);
                }
                // The list object is replaced, and the file is saved even when no item was
                // removed.
                backups.Items = newBackupList;
                SaveToFile();
            }
        }

        /// <summary>
        /// Creates the container and the list on demand, so callers never get null.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<BackupItem> BackupItems
        {
            get
            {
                if (backups == null)
                    backups = new BackupContainer();
                if (backups.Items == null)
                    backups.Items = new ThreadSafeObservableCollection<BackupItem>();
                return backups.Items;
            }
        }

        public bool Backup(BackupItem item)
        {
            if (item == null)
                throw new ArgumentException();

            // The item stays in memory even when the save fails; the return value reports only
            // whether the save succeeded.
            BackupItems.Add(item);
            return SaveToFile();
        }

        private bool SaveToFile()
        {
            bool successful = false;

            if (backups == null)
                backups = new BackupContainer();
            if (backups.Items == null)
                backups.Items = new ThreadSafeObservableCollection<BackupItem>();

            var directory = Path.GetDirectoryName(file);
            // The side file sits in the same directory and is named with the file name without its
            // extension plus SR.UebergangExtension.
            string uebergang_file_name = Path.GetFileNameWithoutExtension(file) + SR.UebergangExtension;
            string uebergang_file = Path.Combine(directory, uebergang_file_name);

            try
            {
                // A failed copy is only logged, and the write still goes ahead with no copy to
                // fall back on.
                if (File.Exists(file))
                    File.Copy(file, uebergang_file, true);
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Error(ex);
            }

            try
            {
                var serializer = new XmlSerializer(typeof(BackupContainer));
                using (TextWriter writer = new StreamWriter(file))
                    serializer.Serialize(writer, backups);
                successful = true;
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger.Error(ex);
            }

            // The side copy is put back only when the write failed, and it is deleted in both
            // cases.
            if (File.Exists(uebergang_file))
            {
                try
                {
                    if (!successful)
                        File.Copy(uebergang_file, file, true);
                    File.Delete(uebergang_file);
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Error(ex);
                }
            }

            return successful;
        }

        public List<BackupItem> GetBackupsSince(DateTime date)
        {
            var infos = new List<BackupItem>();
            // Filters a snapshot of the list and returns only items strictly after the given
            // moment.
            var list = new List<BackupItem>(BackupItems);
            if (list.Count > 0)
                infos = list.FindAll(info => info.Date > date);
            return infos;
        }

        public List<BackupItem> GetBackupsDayIncluded(DateTime date)
        {
            var infos = new List<BackupItem>();
            var list = new List<BackupItem>(BackupItems);
            // Compares calendar days only, so the time part of the given date is ignored.
            if (list.Count > 0)
                infos = list.FindAll(info => (info.Date.Date == date.Date));
            return infos;
        }

        /// <summary>
        /// For each backup, every day key already present that is earlier than the backup's day
        /// gets one more, and then its own day is counted. With items in ascending order on days 1,
        /// 1 and 3, the result is day 1: 3 and day 3: 1, the number of backups on that day or
        /// later.
        /// </summary>
        public Dictionary<DateTime, int> GetBackupList()
        {
            var cache = new Dictionary<DateTime, int>();
            if (BackupItems != null && BackupItems.Count > 0)
            {
                foreach (var backup in BackupItems)
                {
                    var offsets = new List<DateTime>(cache.Keys);
                    foreach (var offsetDateTime in offsets)
                        if (offsetDateTime < backup.Date.Date)
                            cache[offsetDateTime] = cache[offsetDateTime] + 1;

                    if (cache.ContainsKey(backup.Date.Date))
                        cache[backup.Date.Date] = cache[backup.Date.Date] + 1;
                    else
                        cache.Add(backup.Date.Date, 1);
                }
            }
            return cache;
        }
    }
}
