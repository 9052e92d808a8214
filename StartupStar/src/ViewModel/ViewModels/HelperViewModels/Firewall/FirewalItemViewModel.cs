/*
 * Wraps one `FirewallEntry` for a list row. The name and path are copied once. The three block
 * flags are read from the entry and written through to it, and each change is passed to
 * `FirewallController.UpdateItem`. Two commands unblock the entry or remove its allow rule through
 * the controller, then collapse the row.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using StartupStar.Controller;
using StartupStar.Helper;
using StartupStar.Model;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall
{
    public class FirewalItemViewModel : BaseViewModel
    {

        /// <summary>
        /// Defaults to `Visible`, the zero value of `Visibility`.
        /// </summary>
        private Visibility _visibility;

        public string ItemName { get; set; }
        public string ItemPath { get; set; }

        /// <summary>
        /// The same object the controller receives, so setter changes act on the caller's entry.
        /// </summary>
        private FirewallEntry entry;


        public Visibility VisibilityOfEntry
        {
            get { return _visibility; }
            set { _visibility = value; InvokePropertyChanged(nameof(VisibilityOfEntry)); }
        }

        public bool BlockOnName
        {
            get {  return entry.BlockOnName; }
            set 
            {  

                entry.BlockOnName = value;
                FirewallController.UpdateItem(entry);

                InvokePropertyChanged(nameof(BlockOnName)); 
            }
        }

        public bool BlockOnPath
        {
            get {  return entry.BlockOnPath; }
            set 
            {  

                entry.BlockOnPath = value;
                FirewallController.UpdateItem(entry);

                InvokePropertyChanged(nameof(BlockOnPath));
            }
        }

        public bool BlockOnBoth
        {
            get {  return entry.BlockOnBoth; }
            set 
            {  
                entry.BlockOnBoth = value;
                FirewallController.UpdateItem(entry);

                InvokePropertyChanged(nameof(BlockOnBoth));
            }
        }

        public FirewalItemViewModel(FirewallEntry blockedEntry)
        {

            ItemName = blockedEntry.Name;
            ItemPath = blockedEntry.EntryPath;
            entry = blockedEntry;

            // Re-assigning through the setters calls `UpdateItem` three times with unchanged
            // values, in the order both, name, path.
            BlockOnBoth = blockedEntry.BlockOnBoth;
            BlockOnName = blockedEntry.BlockOnName;
            BlockOnPath = blockedEntry.BlockOnPath;


            DeBlockCommand = new RelayCommand(DeBlock);

            RemoveAllowCommand = new RelayCommand(RemoveAllow);

        }

        public ICommand DeBlockCommand { get; set; }

        private void DeBlock(object obj)
        {
            FirewallController.DeBlockTheEntry(entry);
            // The row is only hidden and stays in whatever collection holds it.
            VisibilityOfEntry = Visibility.Collapsed;
        }

        public ICommand RemoveAllowCommand { get; set; }

        private void RemoveAllow(object obj)
        {
            FirewallController.RemoveAllowEntry(entry);
            // As with unblocking, the row is collapsed right after the controller call.
            VisibilityOfEntry = Visibility.Collapsed;
        }


    }
}
