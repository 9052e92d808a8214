/*
 * Runs a stepped wizard with states 0 to 5 for creating or editing a start item, and shows one
 * panel per step through width animations. While creating, the OK and Cancel commands move State
 * forward and back. At either end, or at once when editing an existing item, they close the dialog
 * through ButtonClicked. The State setter refuses to move forward while the item has no executable
 * path, then runs ExecuteShowView and refreshes the button labels. Nothing here fills Panels or
 * ExamplePanel, so both must be set before State changes. Animator hides a panel once it has
 * shrunk to zero width.
 */
namespace StartupStar.ViewModel.ViewModels.HelperViewModels.StartItem
{
    using AbCommons.Commands;
    using AbCommons.ViewModels;
    using PritaNix.Controls.Dialogs.AbMessageBox.Interfaces;
    using StartupStar.Helper;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    public class ItemEditViewModel : BaseViewModel, IAbMessageBoxResultCommand
    {
        /// <summary>
        /// The item being edited. Its NewItem is kept in step with this class's NewItem.
        /// </summary>
        private ItemViewModel _itemViewModel = new ItemViewModel();
        /// <summary>
        /// The commands keep this between 0 and 5. SetStateCommand passes any int straight to the
        /// State setter.
        /// </summary>
        private int _state;

        public Viewbox ExamplePanel;
        private bool _newItem = true;
        public List<FrameworkElement> Panels = new List<FrameworkElement>();

        public ItemEditViewModel()
        {
            OkClickedCommand = new RelayCommand(a =>
            {
                // On the last step, or when editing an existing item, the dialog finishes with OK.
                // Otherwise it tries the next step, which the State setter may refuse.
                if (State == 5 || !NewItem)
                {
                    ButtonClicked?.Invoke(this, new PritaNix.Controls.Dialogs.AbMessageBox.Interfaces.MessageBoxResultArgs(MessageBoxResult.OK));
                }
                else
                {
                    State++;
                }
            });

            CancelClickedCommand = new RelayCommand(a =>
            {
                // For a new item at state 3 this goes back to 2. At state 0, or when editing, it
                // closes with Cancel.
                if (State == 0 || !NewItem)
                {
                    ButtonClicked?.Invoke(this, new PritaNix.Controls.Dialogs.AbMessageBox.Interfaces.MessageBoxResultArgs(MessageBoxResult.Cancel));
                }
                else
                {
                    State--;
                }
            });

            // Closes with Cancel whatever the current step is.
            CloseClickCommand = new RelayCommand(a =>
            {
                ButtonClicked?.Invoke(this, new PritaNix.Controls.Dialogs.AbMessageBox.Interfaces.MessageBoxResultArgs(MessageBoxResult.Cancel));
            });

            SetStateCommand = new RelayCommandGeneric<int>(SetState);

            // Copies the default NewItem value (true) into the item view model.
            ItemViewModel.NewItem = NewItem;
        }

        private void SetState(int i)
        {
            State = i;
        }



        /// <summary>
        /// The setter ignores the value and only raises the change notification. The text depends
        /// on State alone: "Cancel" at step 0, "Backward" otherwise.
        /// </summary>
        public string CancelLabel
        {
            get => State == 0 ? LanguageHelper.GetString("Cancel") : LanguageHelper.GetString("Backward");
            set => InvokePropertyChanged(nameof(CancelLabel));
        }

        public string ForwardLabel
        {
            // The forward button reads "Save" only on the last step, 5.
            get => State == 5 ? LanguageHelper.GetString("Save") : LanguageHelper.GetString("Forward");
            set => InvokePropertyChanged(nameof(ForwardLabel));
        }

        public ICommand OkClickedCommand { get; }

        public ICommand CancelClickedCommand { get; }

        public event ButtonClicked ButtonClicked;

        public ICommand CloseClickCommand { get; }

        public ICommand SetStateCommand { get; }

        public ItemViewModel ItemViewModel
        {
            get => _itemViewModel;
            set => SetProperty(ref _itemViewModel, value);
        }

        public bool NewItem
        {
            get { return _newItem; }
            set
            {
                _newItem = value;
                ItemViewModel.NewItem = value;
                InvokePropertyChanged(nameof(NewItem));
            }
        }

        /// <summary>
        /// Moving back or staying put is always accepted. Moving forward needs a non-empty ExePath;
        /// otherwise the item's Warn is set and the state stays. Example: at 1 with an empty path,
        /// setting 2 keeps 1 and sets Warn. The animation and all three notifications run either
        /// way.
        /// </summary>
        public int State
        {
            get => _state;
            set
            {
                if (!string.IsNullOrEmpty(_itemViewModel.ExePath) || value <= _state)
                {
                    _state = value;
                }
                else
                {
                    ItemViewModel.Warn = true;
                }

                ExecuteShowView();
                InvokePropertyChanged(nameof(State));
                InvokePropertyChanged(nameof(CancelLabel));
                InvokePropertyChanged(nameof(ForwardLabel));
            }
        }

        /// <summary>
        /// Each panel animates over half a second from its current width. The panel whose index
        /// equals State grows to ExamplePanel's width, and every other panel shrinks to 0.
        /// ExamplePanel must be set whenever Panels is not empty.
        /// </summary>
        private void ExecuteShowView()
        {
            for (var i = 0; i < Panels.Count; i++)
            {
                var widthAnimation = new Animator(Panels[i])
                {
                    From = Panels[i].ActualWidth,
                    To = State == i ? ExamplePanel.ActualWidth : 0,
                    Duration = TimeSpan.FromSeconds(.5)
                };
                // Clears any Width animation still running on the panel before the new one starts.
                Panels[i].BeginAnimation(FrameworkElement.WidthProperty, null);
                Panels[i].BeginAnimation(FrameworkElement.WidthProperty, widthAnimation);
            }
        }
    }

    /// <summary>
    /// A DoubleAnimation that makes its panel visible when it is created, and hides it on
    /// completion if the panel ended at zero width.
    /// </summary>
    internal class Animator : DoubleAnimation
    {
        private readonly FrameworkElement _panel;

        public Animator(FrameworkElement panel)
        {
            _panel = panel;
            Completed += Ani_Completed;
            panel.Visibility = Visibility.Visible;
        }

        private void Ani_Completed(object sender, EventArgs e)
        {
            // A width of 0 after completion means this panel was one of the shrinking ones. Hidden
            // keeps it from showing, and its width is already 0.
            if (_panel.ActualWidth == 0)
                _panel.Visibility = Visibility.Hidden;
        }
    }
}
