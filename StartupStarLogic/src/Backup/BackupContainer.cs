/*
 * Holds the backup item list in one root object, which BackupLogic reads from and writes to as
 * XML.
 */
using AbCommons.Collections;

namespace StartupStarLogic.Backup
{
    public class BackupContainer
    {
        private ThreadSafeObservableCollection<BackupItem> items;
        public ThreadSafeObservableCollection<BackupItem> Items
        {
            get { return items; }
            set { items = value; }
        }
    }
}
