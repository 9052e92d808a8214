/*
 * Shows a Status as an icon and localized text in a stack panel, swapped for a combo box while the
 * mouse is over the control or it has keyboard focus. Setting the Status dependency property
 * selects the matching combo entry and updates the text and icon. A selection the user makes is
 * undone at once and only reported through SelectionChanged, so the display changes only when the
 * owner sets Status. The abortSelection flag separates user changes (true) from changes made by
 * code (false). While loaded, the control follows G.CurrentLanguageChanged to retranslate its
 * text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AbSettings;

using StartupLogic;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for StatusTextblockDropdown.xaml
    /// </summary>
    public partial class StatusTextblockDropdown : UserControl
    {
        /// <summary>
        /// True when the next combo selection change counts as the user's. StatusChangedCallback
        /// sets it to false before changing the index, and the handler resets it to true.
        /// </summary>
        private bool abortSelection = true;

        public static DependencyProperty StatusProperty = DependencyProperty.Register("Status", typeof(Status), typeof(StatusTextblockDropdown),  new PropertyMetadata(new PropertyChangedCallback(StatusChangedCallback)));

        [Browsable(true)]
        public event SelectionChangedHandler SelectionChanged;

        public StatusTextblockDropdown()
        {
            
            this.InitializeComponent();
            // When IsVistaOrHigher is false the third entry is removed, so every entry after it
            // moves up one index.
            if (!C.Instance.IsVistaOrHigher)
            {
                comboBox.Items.RemoveAt(2);
            }

            // language event, followed only while the control is shown, so that the static event
            // does not keep a discarded control
            Loaded += (sender, e) => { G.CurrentLanguageChanged += LanguageChanged; LanguageChanged(this, EventArgs.Empty); };
            Unloaded += (sender, e) => G.CurrentLanguageChanged -= LanguageChanged;
        }

        /// <summary>
        /// Retranslates the text from the combo's current index, not from Status. Indexes outside 0
        /// to 2, including -1 for no selection, leave the text unchanged. It also runs on each
        /// Loaded, so a language switch that happened while the control was unloaded is picked up.
        /// </summary>
        private void LanguageChanged(Object o, EventArgs args)
        {
            int index = comboBox.SelectedIndex;
            if (index == 0)
            {
                textBlock.Text = C.L.StatusActive;
            }
            else if (index == 1)
            {
                textBlock.Text = C.L.StatusDeactive;
            }
            else if (index == 2)
            {
                textBlock.Text = C.L.StatusDelayed;
            }
        }

        private static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue == null)
            {
                return;
            }
            StatusTextblockDropdown control = d as StatusTextblockDropdown;
            if (control != null)
            {
                // Marks the index change below as made by code, so the handler neither undoes nor
                // reports it.
                control.abortSelection = false;
                ComboBox combo = control.comboBox;
                var tbl = control.textBlock;
                var img = control.image;

                if (combo != null)
                {
                    Status st = (Status)e.NewValue;
                    // Only Active, Deactive and Delayed update the index, text and icon. Other
                    // values such as Low or Heigh leave the display unchanged.
                    if (st == Status.Active)
                    {
                        combo.SelectedIndex = 0;
                        tbl.Text = C.L.StatusActive;
                        img.Source = (ImageSource)control.FindResource("imageGreen");
                    }
                    else if (st == Status.Deactive)
                    {
                        combo.SelectedIndex = 1;
                        tbl.Text = C.L.StatusDeactive;
                        img.Source = (ImageSource)control.FindResource("imageRed");
                    }
                    else if (st == Status.Delayed)
                    {
                        // Where the constructor removed the third entry, index 2 refers to the
                        // entry that moved into that place, if there is one.
                        combo.SelectedIndex = 2;
                        tbl.Text = C.L.StatusDelayed;
                        img.Source = (ImageSource)control.FindResource("imageYellow");
                    }
                }
                control.abortSelection = true;
            }
        }

        [Category("Common")]
        [Browsable(true)]
        public Status Status
        {
            get
            {
                return (Status)GetValue(StatusProperty);
            }
            set
            {
                SetValue(StatusProperty, value);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            stackPanel.Visibility = Visibility.Hidden;
            comboBox.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // The combo stays shown while it has keyboard focus, and comboBox_LostKeyboardFocus
            // swaps the stack panel back later.
            if (!comboBox.IsKeyboardFocused)
            {
                stackPanel.Visibility = Visibility.Visible;
                comboBox.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            stackPanel.Visibility = Visibility.Hidden;
            comboBox.Visibility = Visibility.Visible;
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (abortSelection)
            {
                // The new index is read before the revert below, because the revert moves
                // SelectedIndex back.
                int index = comboBox.SelectedIndex;
                ComboBox combo = (ComboBox)sender;
                // Setting SelectedItem raises this handler again, which sees false and only resets
                // the flag. With no removed item the selection falls back to null.
                abortSelection = false;
                if (e.RemovedItems.Count > 0)
                {
                    combo.SelectedItem = e.RemovedItems[0];
                }
                else
                {
                    combo.SelectedItem = null;
                }

                if (SelectionChanged != null)
                {
                    // Indexes 0 to 4 map to Active, Deactive, Delayed, Low and Heigh. For example,
                    // choosing index 1 while Active is shown reports Deactive but leaves Active
                    // selected until the owner sets Status.
                    if (index == 0)
                    {
                        SelectionChanged(this, Status.Active);
                    }
                    else if (index == 1)
                    {
                        SelectionChanged(this, Status.Deactive);
                    }
                    else if (index == 2)
                    {
                        SelectionChanged(this, Status.Delayed);
                    }
                    else if (index == 3)
                    {
                        SelectionChanged(this, Status.Low);
                    }
                    else if (index == 4)
                    {
                        SelectionChanged(this, Status.Heigh);
                    }
                }

            }
            else
            {
                this.abortSelection = true;
            }
        }

        private void comboBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!comboBox.IsMouseOver)
            {
                stackPanel.Visibility = Visibility.Visible;
                comboBox.Visibility = Visibility.Hidden;
            }
        }

        private void comboBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key release re-reports the selected item. If the item cannot be cast to
                // Status, the exception is swallowed and nothing is reported.
                Status st = (Status)comboBox.SelectedItem;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, st);
                }
            }
            catch (Exception)
            {
                // ignored
            }

            
        }

        private void comboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Clearing focus after the drop-down closes raises comboBox_LostKeyboardFocus, which
            // shows the stack panel again unless the mouse is still over the combo.
            DependencyObject scope = FocusManager.GetFocusScope(comboBox);
            FocusManager.SetFocusedElement(scope, null);
            Keyboard.ClearFocus();
        }

    }
}
