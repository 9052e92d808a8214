/*
 * Records one autostart entry for backup: a view-model copy of the entry, whether it should be
 * created or deleted, and when the record was made. AutostartEntry turns the stored view model
 * back into an entry through its GetEntry.
 */
namespace StartupStar.Model
{
    using StartupLogic;
    using System;
    using System.Text.Json.Serialization;
    using StartItemViewModel = ViewModel.ViewModels.HelperViewModels.StartItem.ItemViewModel;

    internal class BackupAutostartEntry
    {
        /// <summary>
        /// The action to carry out with the stored entry when this backup record is used.
        /// </summary>
        public enum ToDoEnum
        {
            CREATE,
            DELETE
        }
        public StartItemViewModel Entry;
        public ToDoEnum ToDo;
        /// <summary>
        /// The field initializer covers the JSON path, where only the parameterless constructor
        /// runs. A stored value then overwrites it.
        /// </summary>
        public DateTime CreateTime = DateTime.Now;

        /// <summary>
        /// For reading the JSON files: the fields are filled after construction.
        /// </summary>
        [JsonConstructor]
        public BackupAutostartEntry()
        {
        }

        public BackupAutostartEntry(IAutostartEntry autostartEntry = null, DateTime? createTime = null, ToDoEnum toDo = ToDoEnum.CREATE)
        {
            Entry = new StartItemViewModel(autostartEntry);
            ToDo = toDo;
            // A null createTime means "now", so callers only pass a time when they restore an
            // older record.
            CreateTime = createTime ?? DateTime.Now;
        }

        public IAutostartEntry AutostartEntry()
        {
            return Entry.GetEntry();
        }
    }
}
