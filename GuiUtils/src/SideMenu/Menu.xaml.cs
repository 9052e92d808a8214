/*
 * Vertical panel of Item entries that deselects the previously recorded entry whenever another
 * becomes selected, and records the new one in SelectedItem.
 */
namespace GuiUtils.SideMenu
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : StackPanel
    {
        #region Properties

        public Item SelectedItem { get; set; }

        #endregion
        #region Public methods

        public Menu()
        {
            InitializeComponent();
        }

        public void SetSelectedItem(int index)
        {
            SetSelectedItem(Children[index] as Item);
        }

        public void SetSelectedItem(Item item)
        {
            // Choosing the recorded entry again does nothing, so its Click is not raised twice.
            // Otherwise the old entry is deselected before the new one is selected and its Click
            // fires.
            if (item != SelectedItem)
            {
                if (SelectedItem != null)
                    SelectedItem.IsSelected = false;

                item.IsSelected = true;
                SelectedItem = item;
            }
        }

        #endregion
        #region Callbacks

        /// <summary>
        /// Runs on a press on the panel. It adopts any entry that has marked itself selected but is
        /// not yet recorded, deselecting the previous one.
        /// </summary>
        private void m_stackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Looking for selected menu item
            foreach (Item item in Children)
            {
                if (item.IsSelected && item != SelectedItem)
                {
                    if (SelectedItem != null)
                        SelectedItem.IsSelected = false;

                    SelectedItem = item;
                }
            }
        }

        #endregion
    }
}
