/*
 * Records one change to an autostart entry: its kind, the entry after and before the change, and
 * when it was made. Items sort newest first. Equality, EntryString and TypeChanged all look at the
 * pair of entries. An item stands for one entry when only one is set, or when both are set and
 * equal.
 */
using System;
using StartupLogic;

namespace StartupStarLogic.Backup
{
    public class BackupItem : IComparable<BackupItem>, IEquatable<BackupItem>
    {
        private DateTime date;
        private BackupType type;
        private AutostartEntry newEntry = null;
        private AutostartEntry oldEntry = null;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor. An item made here keeps Date
        /// at DateTime.MinValue until the setter runs.
        /// </summary>
        public BackupItem()
        {
        }

        public BackupItem(BackupType type, AutostartEntry newEntry, AutostartEntry oldEntry)
        {
            this.type = type;
            this.newEntry = newEntry;
            this.oldEntry = oldEntry;
            // This is local time, and BackupLogic compares local times when it filters by age.
            this.date = DateTime.Now;
        }

        public BackupType Type
        {
            get { return type; }
            set { type = value; }
        }

        public AutostartEntry NewEntry
        {
            get { return newEntry; }
            set { newEntry = value; }
        }

        public AutostartEntry OldEntry
        {
            get { return oldEntry; }
            set { oldEntry = value; }
        }

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Reverses the date order so later items come first. An item at 10:00 compared with one at
        /// 11:00 gets a negative Date.CompareTo, so it returns 1 and sorts after the other.
        /// </summary>
        public int CompareTo(BackupItem other)
        {
            var sortResult = Date.CompareTo(other.Date);
            if (sortResult == 0)
                return 0;
            if (sortResult < 1)
                return 1;
            return -1;
        }

        public bool Equals(BackupItem other)
        {
            if (other == null)
                return false;

            AutostartEntry oneEntry = null;
            AutostartEntry otherEntry = null;

            // When both entries are set but differ, oneEntry stays null and the method returns
            // false, even when the item is compared with itself.
            if (NewEntry != null && OldEntry != null)
            {
                if (NewEntry.Equals(OldEntry))
                    oneEntry = OldEntry;
            }
            else if (NewEntry != null)
                oneEntry = NewEntry;
            else if (OldEntry != null)
                oneEntry = OldEntry;

            var otherNewEntry = other.NewEntry;
            var otherOldEntry = other.OldEntry;

            if (otherNewEntry != null && otherOldEntry != null)
            {
                if (otherNewEntry.Equals(otherOldEntry))
                    otherEntry = otherNewEntry;
            }
            else if (otherNewEntry != null)
                otherEntry = otherNewEntry;
            else if (otherOldEntry != null)
                otherEntry = otherOldEntry;

            // Type and Date play no part here. Two items match when their single entries are equal
            // by AutostartEntry.Equals.
            if (oneEntry != null && oneEntry.Equals(otherEntry))
                return true;

            return false;
        }

        public override string ToString()
        {
            return Date.ToString();
        }

        /// <summary>
        /// Null when both entries are missing, or when both are set but differ.
        /// </summary>
        public string EntryString
        {
            get
            {
                if (NewEntry != null && OldEntry != null)
                {
                    if (NewEntry.Equals(OldEntry))
                        return NewEntry.ToString();
                }
                else
                {
                    if (NewEntry != null)
                        return NewEntry.ToString();
                    else if (OldEntry != null)
                        return OldEntry.ToString();
                }
                return null;
            }
        }

        public Type TypeChanged
        {
            get
            {
                // Non-null only for a Changed item whose new entry has a different runtime class
                // than the old one.
                if (Type == BackupType.Changed && NewEntry != null && OldEntry != null && NewEntry.GetType() != OldEntry.GetType())
                    return NewEntry.GetType();

                return null;
            }
        }
    }
}
