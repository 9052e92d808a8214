/*
 * Keeps the list of blocked autostart entries in an XML file whose name is derived from the given
 * path. The constructor loads that file and then takes over any older-format list found at the
 * given path itself. AddEntry and RemoveEntry change the list and save it; ChangeEntry only saves.
 * SaveToFile writes under a side copy that is put back if the write fails. The constructor and
 * SaveToFile both hold lockObject.
 */
using AbCommons.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using log4net;
using StartupLogic;

namespace StartupStarLogic
{
    public class BlockLogic
    {
        private string blockFile = null;
        private ThreadSafeObservableCollection<BlockEntry> blockedItems = null;
        private readonly ILog logger = null;
        /// <summary>
        /// Taken by the constructor and by SaveToFile. SaveToFile runs inside the constructor's
        /// lock, which works because C# locks can be re-entered by the same thread.
        /// </summary>
        private object lockObject = new object();

        public BlockLogic(string file, ILog logger)
        {
            try
            {
                lock (lockObject)
                {
                    this.logger = logger;
                    var directory = Path.GetDirectoryName(file);
                    // The block file is the given name without its extension, plus
                    // SR.BlockFileExtension, plus the original extension, in the same directory.
                    // If the path has no directory, blockFile stays null, File.Exists returns
                    // false and the list starts empty.
                    string blockFileName = Path.GetFileNameWithoutExtension(file) + SR.BlockFileExtension + Path.GetExtension(file);
                    if (directory != null)
                        blockFile = Path.Combine(directory, blockFileName);

                    if (!File.Exists(blockFile))
                        blockedItems = new ThreadSafeObservableCollection<BlockEntry>();
                    else
                    {
                        try
                        {
                            var serializer = new XmlSerializer(typeof(ThreadSafeObservableCollection<BlockEntry>));
                            TextReader reader = new StreamReader(blockFile);
                            var obj = serializer.Deserialize(reader);
                            reader.Close();
                            if (obj != null)
                                blockedItems = (ThreadSafeObservableCollection<BlockEntry>)obj;
                        }
                        catch (Exception ex)
                        {
                            if (this.logger != null)
                                this.logger.Error(ex);
                        }

                        // A file that could not be read leaves an empty list.
                        if (blockedItems == null)
                            blockedItems = new ThreadSafeObservableCollection<BlockEntry>();
                    }

                    // The older format is a plain list of AutostartEntry. Each item is taken over
                    // with both flags set and saved. The old file is then deleted, but only when it
                    // was read and its entries saved; otherwise it stays for the next start.
                    if (File.Exists(file))
                    {
                        var serializer = new XmlSerializer(typeof(ThreadSafeObservableCollection<AutostartEntry>));
                        TextReader reader = new StreamReader(file);
                        bool migrated = false;
                        try
                        {
                            var obj = serializer.Deserialize(reader);
                            reader.Close();
                            // Set once the old file has been read, so an old file that is empty or
                            // null is deleted too. When the old file has items, the flag becomes
                            // the result of the save instead.
                            migrated = true;
                            if (obj != null)
                            {
                                var uralte_list = (ThreadSafeObservableCollection<AutostartEntry>)obj;
                                if (uralte_list.Count > 0)
                                {
                                    // Old items are added without the duplicate check that
                                    // AddEntry does.
                                    foreach (var item in uralte_list)
                                        blockedItems.Add(new BlockEntry { BlockByName = true, BlockByPath = true, BlockItem = item });
                                    migrated = SaveToFile();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (this.logger != null)
                                this.logger.Error(ex);
                        }
                        finally
                        {
                            // Closes the reader on every path, including when Deserialize throws;
                            // a second Close after the earlier one has no effect.
                            reader.Close();
                            if (migrated && File.Exists(file))
                                File.Delete(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other error, such as from opening the reader or deleting the file, is
                // logged, and the object stays usable with whatever list it holds.
                if (this.logger != null)
                    this.logger.Error(ex);
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<BlockEntry> BlockedItems
        {
            get
            {
                if (blockedItems == null)
                    blockedItems = new ThreadSafeObservableCollection<BlockEntry>();
                return blockedItems;
            }
        }

        public bool AddEntry(AutostartEntry item)
        {
            if (item == null)
                throw new ArgumentException();

            // Searches a snapshot of the list. If an equal entry is already blocked, the method
            // returns true without writing the file.
            var check = new List<BlockEntry>(blockedItems);
            if (check.Count > 0)
            {
                var result = check.Find(i => i.BlockItem.Equals(item));
                if (result != null)
                    return true;
            }

            // New entries are blocked by both name and path.
            blockedItems.Add(new BlockEntry { BlockByName = true, BlockByPath = true, BlockItem = item });

            return SaveToFile();
        }

        /// <summary>
        /// Matches by equality of BlockItem rather than by reference, so a different BlockEntry
        /// with an equal item removes the stored one. Returns false when nothing matches.
        /// </summary>
        public bool RemoveEntry(BlockEntry item)
        {
            if (item == null)
                throw new ArgumentException();

            var check = new List<BlockEntry>(blockedItems);
            if (check.Count > 0)
            {
                var result = check.Find(i => i.BlockItem.Equals(item.BlockItem));
                if (result != null)
                {
                    blockedItems.Remove(result);
                    return SaveToFile();
                }
            }

            return false;
        }

        /// <summary>
        /// Only writes the current list to the file.
        /// </summary>
        public bool ChangeEntry()
        {
            return SaveToFile();
        }

        private bool SaveToFile()
        {
            lock (lockObject)
            {
                var successful = false;

                if (blockedItems == null)
                    blockedItems = new ThreadSafeObservableCollection<BlockEntry>();

                var directory = Path.GetDirectoryName(blockFile);
                string uebergang_file_name = Path.GetFileNameWithoutExtension(blockFile) + SR.UebergangExtension;
                string uebergang_file = Path.Combine(directory, uebergang_file_name);

                // This copy is not inside a try, so an exception from it leaves SaveToFile and
                // reaches the caller.
                if (File.Exists(blockFile))
                    File.Copy(blockFile, uebergang_file, true);

                try
                {
                    var serializer = new XmlSerializer(typeof(ThreadSafeObservableCollection<BlockEntry>));
                    using (TextWriter writer = new StreamWriter(blockFile))
                        serializer.Serialize(writer, blockedItems);
                    successful = true;
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Error(ex);
                }

                try
                {
                    if (File.Exists(uebergang_file))
                    {
                        // The side copy is put back only when the write failed, and it is deleted
                        // in both cases.
                        if (!successful)
                            File.Copy(uebergang_file, blockFile, true);
                        File.Delete(uebergang_file);
                    }
                }
                catch (Exception ex)
                {
                    if (logger != null)
                        logger.Error(ex);
                }

                return successful;
            }
        }
    }
}
