/*
 * Presents one FirewallEntry as a list row. The three blocking switches read and write that entry
 * directly and push each change to FirewallController at once. The two commands undo the entry
 * through the controller and then collapse the row. All three switches go through the entry field,
 * so whatever that entry holds is what the row shows.
 */
using AbCommons.Commands;
using AbCommons.ViewModels;
using StartupStar.Controller;
using StartupStar.Model;
using System.Windows;
using System.Windows.Input;

namespace StartupStar.ViewModel.ViewModels.HelperViewModels.Firewall
{
    public class FirewallItemViewModel : BaseViewModel
    {
        public string ItemName { get; set; }
        public string ItemPath { get; set; }
        /// <summary>
        /// Starts as Visible, the enum's zero value, and only the two commands change it, setting
        /// it to Collapsed to hide the row after they act.
        /// </summary>
        private Visibility _visibility;
        private FirewallEntry entry;

        public Visibility VisibilityOfEntry
        {
            get => _visibility;
            set
            {
                _visibility = value;
                InvokePropertyChanged(nameof(VisibilityOfEntry));
            }
        }

        /// <summary>
        /// Each switch setter writes the entry first, then passes it to UpdateItem, then notifies
        /// the view, so bindings refresh only after the controller has been handed the new value.
        /// </summary>
        public bool BlockOnName
        {
            get => entry.BlockOnName;
            set 
            { 
                entry.BlockOnName = value;
                FirewallController.UpdateItem(entry);
                InvokePropertyChanged(nameof(BlockOnName));
            }
        }
        public bool BlockOnPath
        {
            get => entry.BlockOnPath;
            set
            {
                entry.BlockOnPath = value;
                FirewallController.UpdateItem(entry);
                InvokePropertyChanged(nameof(BlockOnPath));
            }
        }
        public bool BlockOnBoth
        {
            get => entry.BlockOnBoth;
            set
            {
                entry.BlockOnBoth = value;
                FirewallController.UpdateItem(entry);
                InvokePropertyChanged(nameof(BlockOnBoth));
            }
        }

        /// <summary>
        /// entry must be assigned before the three setters below, because they dereference it. Each
        /// setter stores the value the entry already has, so construction calls UpdateItem three
        /// times without changing any flag.
        /// </summary>
        public FirewallItemViewModel(FirewallEntry blockedEntry)
        {
            ItemName = blockedEntry.Name;
            ItemPath = blockedEntry.EntryPath;
            entry = blockedEntry;
            BlockOnBoth = blockedEntry.BlockOnBoth;
            BlockOnName = blockedEntry.BlockOnName;
            BlockOnPath = blockedEntry.BlockOnPath;
            DeBlockCommand = new RelayCommand(DeBlock);
            RemoveAllowCommand = new RelayCommand(RemoveAllow);
        }

        public ICommand DeBlockCommand { get; set; }
        /// <summary>
        /// Calls the controller before collapsing, so if DeBlockTheEntry throws, the row stays
        /// visible. RemoveAllow below follows the same order.
        /// </summary>
        private void DeBlock(object obj)
        {
            FirewallController.DeBlockTheEntry(entry);
            VisibilityOfEntry = Visibility.Collapsed;
        }
        public ICommand RemoveAllowCommand { get; set; }
        private void RemoveAllow(object obj)
        {
            FirewallController.RemoveAllowEntry(entry);
            VisibilityOfEntry = Visibility.Collapsed;
        }
    }
}
