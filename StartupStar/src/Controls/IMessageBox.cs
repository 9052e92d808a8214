/*
 * Shows message boxes as controls inside one shared overlay panel, not as separate windows.
 * GetMessageboxPanel lazily creates the single static MessageBoxPanel, and Show and ShowSpecial do
 * nothing until it exists. Each call adds a new box to the panel's children and makes the panel
 * visible. A click first has CleanUp remove the box from the panel, then reports the choice
 * through the ReadyFunc or ReadyDelayFunc the box was built with. The special variant asks for a
 * delay time and passes it along with OK or Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using StartupLogic;

namespace StartupStar.Controls
{
    /// <summary>
    /// Interaction logic for InternalMessageBox.xaml
    /// </summary>
    public partial class IMessageBox : UserControl
    {

        /// <summary>
        /// Shared by every box: created by GetMessageboxPanel and read by Show, ShowSpecial and
        /// CleanUp. While it is null, Show and ShowSpecial silently do nothing.
        /// </summary>
        private static MessageBoxPanel _messageBoxPanel = null;
        private MessageBoxButton _buttons;
        private ReadyFunc _readyFunc = null;
        private ReadyDelayFunc _readyDelayFunc = null;
        /// <summary>
        /// True only for boxes built by the delay constructor, and makes button1 and button2 report
        /// through _readyDelayFunc instead of _readyFunc.
        /// </summary>
        private bool isSpecial = false;

        /// <summary>
        /// Builds the delay-request box: OK and Cancel labels plus the visible delay input, whose
        /// value either button passes to func.
        /// </summary>
        private IMessageBox(ReadyDelayFunc func)
        {
            this.InitializeComponent();
            isSpecial = true;
            _readyDelayFunc = func;
            _buttons = MessageBoxButton.OKCancel;

            textBlock1.Text = C.L.DelayRequest;
            image1.Source = (ImageSource)this.FindResource("imageDelay");
            button1.Content = C.L.Ok;
            button2.Content = C.L.Cancel;
            labelDelay.Visibility = Visibility.Visible;
            integerUpDownDelayTime.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds an ordinary box, where buttons decides both the labels and, later, which
        /// MessageBoxResult each click reports.
        /// </summary>
        private IMessageBox(String text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            this.InitializeComponent();
            _readyFunc = func;
            _buttons = buttons;
            
            // The text is shown as given, and an image value outside the four cases below leaves
            // image1's source as it was.
            textBlock1.Text = text;
            
            // set icon
            if (image == IMessageBoxImage.Question)
            {
                image1.Source = (ImageSource)this.FindResource("imageQuestion");
            }
            else if (image == IMessageBoxImage.Warning)
            {
                image1.Source = (ImageSource)this.FindResource("imageWarning");
            }
            else if (image == IMessageBoxImage.Error)
            {
                image1.Source = (ImageSource)this.FindResource("imageError");
            }
            else if (image == IMessageBoxImage.Info)
            {
                image1.Source = (ImageSource)this.FindResource("imageInfo");
            }

            // set buttons
            if (_buttons == MessageBoxButton.OK)
            {
                button1.Content = C.L.Ok;
                // With a single button, button1 is centred with a bottom margin and button2 is
                // hidden, so only OK can be clicked.
                button1.Margin = new Thickness(0.0, 0.0, 0.0, 20.0);
                button1.HorizontalAlignment = HorizontalAlignment.Center;
                button2.Visibility = Visibility.Hidden;
            }
            else if (_buttons == MessageBoxButton.OKCancel)
            {
                button1.Content = C.L.Ok;
                button2.Content = C.L.Cancel;
            }
            else if (_buttons == MessageBoxButton.YesNo)
            {
                button1.Content = C.L.Yes;
                button2.Content = C.L.No;
            }
            else if (_buttons == MessageBoxButton.YesNoCancel)
            {
                button1.Content = C.L.Yes;
                button2.Content = C.L.No;
                button3.Content = C.L.Cancel;
                // Three buttons: the right margins move button1 and button2 left to make room for
                // button3, which is made visible and reports Cancel.
                button2.Margin = new Thickness(0.0, 0.0, 97.0, 19.0);
                button1.Margin = new Thickness(0.0, 0.0, 178.0, 19.0);
                button3.Visibility = Visibility.Visible;
            }
        }

        // OK CLICK
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // The box is removed before the callback runs, so the callback already finds the panel
            // without this box.
            CleanUp();
            if (isSpecial && _readyDelayFunc != null)
            {
                // Stays -1 when reading or casting the delay value throws, so the callback still
                // runs with a marker value.
                int time = -1;
                try
                {
                    time = (int)this.integerUpDownDelayTime.Value;
                }
                catch (Exception)
                {
                    // ignored
                }
                _readyDelayFunc(MessageBoxResult.OK, time);
            }
            else if(_readyFunc != null)
            {
                // In YesNo and YesNoCancel boxes button1 reads Yes, so it reports Yes there and OK
                // in every other case.
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                {
                    _readyFunc(MessageBoxResult.Yes);
                    return;
                }
                _readyFunc(MessageBoxResult.OK);
            }
        }

        // NO / CANCEL CLICK
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            if (isSpecial && _readyDelayFunc != null)
            {
                int time = -1;
                try
                {
                    time = (int)this.integerUpDownDelayTime.Value;
                }
                catch (Exception)
                {
                    // ignored
                }
                _readyDelayFunc(MessageBoxResult.Cancel, time);

            }
            else if (_readyFunc != null)
            {
                // in case of a Yes/No dialog the result is "No"
                if (_buttons == MessageBoxButton.YesNo || _buttons == MessageBoxButton.YesNoCancel)
                {
                    _readyFunc(MessageBoxResult.No);
                    return;
                }
                // In OK and OKCancel boxes button2 is the Cancel button.
                _readyFunc(MessageBoxResult.Cancel);
            }
        }

        // CANCEL CLICK
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            CleanUp();
            // button3 only reports to _readyFunc, and a delay box has none, so there a click only
            // removes the box.
            if (_readyFunc != null)
            {
                _readyFunc(MessageBoxResult.Cancel);
            }
        }

        private void CleanUp()
        {
            // remove from panel
            if (_messageBoxPanel != null)
            {
                _messageBoxPanel.Panel.Children.Remove(this);
                // The panel is hidden once at most one child remains, and stays visible while more
                // are left.
                if (_messageBoxPanel.Panel.Children.Count <= 1)
                {
                    _messageBoxPanel.Visibility = Visibility.Hidden;
                }
            }
        }

        private void integerUpDownDelayTime_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                int time = (int)e.NewValue;
                if (time < 0)
                {
                    // Negative delays are clamped to 0. Setting Value raises this handler again
                    // with 0, which passes the check.
                    integerUpDownDelayTime.Value = 0;
                }
            }
        }

        // Methods
        public static MessageBoxPanel GetMessageboxPanel()
        {
            // Instance null -> create it
            if (_messageBoxPanel == null)
            {
                // Created on the first call, and every later call returns the same instance.
                _messageBoxPanel = new MessageBoxPanel();
            }
            return _messageBoxPanel;
        }

        public static void Show(String text, IMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func)
        {
            // Show messagebox on panel, if it exists
            if (_messageBoxPanel != null)
            {
                IMessageBox box = new IMessageBox(text, image, buttons, func);
                // Each call stacks a new box, and earlier boxes stay on the panel until one of
                // their buttons is clicked.
                _messageBoxPanel.Panel.Children.Add(box);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

        public static void ShowSpecial(ReadyDelayFunc func)
        {
            // Show messagebox on panel, if it exists
            if (_messageBoxPanel != null)
            {
                IMessageBox box = new IMessageBox(func);
                _messageBoxPanel.Panel.Children.Add(box);
                _messageBoxPanel.Visibility = Visibility.Visible;
            }
        }

    }
}
