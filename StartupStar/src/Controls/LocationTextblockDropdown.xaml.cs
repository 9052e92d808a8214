/*
 * Shows a Location as a text block that swaps to a combo box on hover or keyboard focus, and swaps
 * back once neither the mouse nor focus remains. A user's pick is not kept in the box: it is
 * reverted and only reported through SelectionChanged, so the shown value changes only when the
 * owner writes the Location property back. The abortSelection flag separates user changes (true)
 * from changes the code makes itself (false).
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using StartupLogic;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for LocationTextblockDropdown.xaml
    /// </summary>
    public partial class LocationTextblockDropdown : UserControl
    {
        #region events
        [Browsable(true)]
        public event LocationSelectionChangedHandler SelectionChanged;
        #endregion

        public static DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(StartupLogic.Location), typeof(LocationTextblockDropdown), new PropertyMetadata(new PropertyChangedCallback(LocationChangedCallback)));
        /// <summary>
        /// True means the next combo box change is a user pick to report; false means it was made
        /// by code and is swallowed, after which the handler sets it back to true.
        /// </summary>
        private bool abortSelection = true;
        public LocationTextblockDropdown()
        {
            abortSelection = false;            
            InitializeComponent();
            abortSelection = true;
            //if we are not running under vista or higher, we will remove the option for Mushroom
            if (!C.Instance.IsVistaOrHigher)
            {
                // The index checks elsewhere assume the item order Extended, Normal, Mushroom;
                // with the third item removed, index 2 can't be selected.
                comboBox.Items.RemoveAt(2);
            }

            

        }

        /// <summary>
        /// Mirrors the property into the combo box without raising SelectionChanged: the change
        /// event fired by the index assignment is swallowed, and the flag is reset afterwards in
        /// case the index was already equal and no event fired. A Location matching none of the
        /// three leaves the selection unchanged.
        /// </summary>
        private static void LocationChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            //do not throw in the startup of the UI.
            if (e.NewValue == null)
            {
                return;
            }

            LocationTextblockDropdown control = d as LocationTextblockDropdown;
            if (control != null)
            {
                control.abortSelection = false;
                ComboBox comboBox = control.comboBox;
                if (comboBox != null)
                {
                    Location location = (Location)e.NewValue;
                    if (location.Equals(StartupLogic.Location.Extended))
                    {
                        comboBox.SelectedIndex = 0;
                    }
                    else if (location.Equals(StartupLogic.Location.Normal))
                    {
                        comboBox.SelectedIndex = 1;
                    }
                    else if (location.Equals(StartupLogic.Location.Mushroom))
                    {
                        comboBox.SelectedIndex = 2;
                    }

                }
                control.abortSelection = true;
            }
         }

        [Category("Common"), Browsable(true)]
        public Location Location
        {
            get { return (StartupLogic.Location)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            textBlock.Visibility = Visibility.Collapsed;
            comboBox.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stays in combo mode while the combo box holds keyboard focus;
            // comboBox_LostKeyboardFocus swaps back later in that case.
            if (!comboBox.IsKeyboardFocused)
            {
                textBlock.Visibility = Visibility.Visible;
                comboBox.Visibility = Visibility.Collapsed;
            }
        }

        private void UserControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBlock.Visibility = Visibility.Collapsed;
            comboBox.Visibility = Visibility.Visible;
        }
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //to ovoid the loading of the ui to create the event
            if (abortSelection)
            {
                // Read before the revert, so this is the user's pick. Example: the box shows
                // Normal (1) and the user picks Extended (0); the box goes back to Normal, and
                // listeners get Location.Extended.
                int index = comboBox.SelectedIndex;
                ComboBox box = (ComboBox)sender;

                // Cleared so the change event fired by the revert below is swallowed; with no
                // previous item the box is cleared instead.
                abortSelection = false;
                if (e.RemovedItems.Count > 0)
                {
                    box.SelectedItem = e.RemovedItems[0];
                }
                else
                {
                    box.SelectedItem = null;
                }

                if (SelectionChanged != null)
                {
                    if (index == 0)
                    {
                        SelectionChanged(this, Location.Extended);
                    }
                    else if (index == 1)
                    {
                        SelectionChanged(this, Location.Normal);
                    }
                    else if (index == 2)
                    {
                        SelectionChanged(this, Location.Mushroom);
                    }
                }
                
            }
            else
            {
                abortSelection = true;
            }

        }

        private void comboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!comboBox.IsMouseOver)
            {
                textBlock.Visibility = Visibility.Visible;
                comboBox.Visibility = Visibility.Collapsed;
            }
        }

        private void comboBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Reports the current item on any key release; if it can't be cast to Location,
                // the exception is swallowed and nothing is raised.
                Location location = (StartupLogic.Location)comboBox.SelectedItem;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, location);
                }
            }
            catch (Exception) { }
        }

        private void comboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Clearing focus fires comboBox_LostKeyboardFocus, which collapses the combo box
            // unless the mouse is still over it.
            DependencyObject scope = FocusManager.GetFocusScope(comboBox);
            FocusManager.SetFocusedElement(scope, null);
            Keyboard.ClearFocus();
        }

    }
}
