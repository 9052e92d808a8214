/*
 * Shows a start user as a text block that turns into a combo box while the mouse is over it or it
 * has keyboard focus. The StartUser dependency property drives the combo's selection, with Root at
 * index 0 and User at index 1. A selection the user makes is undone at once and only reported
 * through SelectionChanged, so the shown value changes only when the owner sets StartUser. The
 * abortSelection flag tells the selection handler whether a change came from the user (true) or
 * from code (false).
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
    /// Interaction logic for StartUserTextblockDropdown.xaml
    /// </summary>
    public partial class StartUserTextblockDropdown : UserControl
    {
        /// <summary>
        /// True when the next combo selection change counts as the user's. Code that changes the
        /// selection sets it to false first, and the handler resets it to true.
        /// </summary>
        private bool abortSelection = true;

        public static DependencyProperty StartUserProperty = DependencyProperty.Register("StartUser", typeof(StartUser), typeof(StartUserTextblockDropdown),  new PropertyMetadata(new PropertyChangedCallback(StartUserChangedCallback)));

        [Browsable(true)]
        public event StartUserSelectionChangedHandler SelectionChanged;

        public StartUserTextblockDropdown()
        {
            // Selection changes raised while the XAML loads are treated as coming from code, so
            // they are neither undone nor reported.
            abortSelection = false;
            this.InitializeComponent();
            abortSelection = true;
        }

        private static void StartUserChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue == null)
            {
                return;
            }
            StartUserTextblockDropdown control = d as StartUserTextblockDropdown;
            if (control != null)
            {
                // Marks the index change below as made by code, so the handler neither undoes nor
                // reports it. A StartUser that is neither Root nor User leaves the index
                // unchanged.
                control.abortSelection = false;
                ComboBox combo = control.comboBox;
                if (combo != null)
                {
                    StartUser us = (StartUser)e.NewValue;
                    if (us == StartUser.Root)
                    {
                        combo.SelectedIndex = 0;
                    }
                    else if (us == StartUser.User)
                    {
                        combo.SelectedIndex = 1;
                    }
                }
                control.abortSelection = true;
            }
        }

        [Category("Common")]
        [Browsable(true)]
        public StartUser StartUser
        {
            get
            {
                return (StartUser)GetValue(StartUserProperty);
            }
            set
            {
                SetValue(StartUserProperty, value);
            }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            textBlock.Visibility = Visibility.Hidden;
            comboBox.Visibility = Visibility.Visible;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // The combo stays shown while it has keyboard focus, and comboBox_LostKeyboardFocus
            // swaps it back later.
            if (!comboBox.IsKeyboardFocused)
            {
                textBlock.Visibility = Visibility.Visible;
                comboBox.Visibility = Visibility.Hidden;
            }
        }

        private void UserControl_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBlock.Visibility = Visibility.Hidden;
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
                    // Only indexes 0 and 1 are reported. For example, picking User while Root is
                    // shown reports User but leaves Root selected until the owner sets StartUser.
                    if (index == 0)
                    {
                        SelectionChanged(this, StartUser.Root);
                    }
                    else if (index == 1)
                    {
                        SelectionChanged(this, StartUser.User);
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
                textBlock.Visibility = Visibility.Visible;
                comboBox.Visibility = Visibility.Hidden;
            }
        }

        private void comboBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // Any key release re-reports the selected item. If the item cannot be cast to
                // StartUser, the exception is swallowed and nothing is reported.
                StartUser us = (StartUser)comboBox.SelectedItem;
                if (SelectionChanged != null)
                {
                    SelectionChanged(this, us);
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
            // hides the combo unless the mouse is still over it.
            DependencyObject scope = FocusManager.GetFocusScope(comboBox);
            FocusManager.SetFocusedElement(scope, null);
            Keyboard.ClearFocus();
        }

    }
}
