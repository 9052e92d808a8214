/*
 * Code-behind that shows a hover popup for each of four action buttons. Entering a button opens
 * that button's popup, points a shared arrow popup at it, and sets the matching MouseIsOver flag
 * on the `StartItemViewModel` data context. Leaving the button clears the flag and closes both
 * popups.
 */
using StartupStar.ViewModel.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;

namespace StartupStar.View.Controls
{
    /// <summary>
    /// Interaction logic for ContextMenueContent.xaml
    /// </summary>
    public partial class ContextMenueContent : UserControl
    {
        public ContextMenueContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// `DataContext` must be a `StartItemViewModel` here. The `as` cast gives null otherwise,
        /// and setting the flag then throws `NullReferenceException`.
        /// </summary>
        private void ButtonAktivieren_OnMouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as StartItemViewModel).MouseIsOverActivate = false;
            PopupAktivierenButton.IsOpen = false;
            PopupArrowLeft.IsOpen = false;
        }

        private void ButtonAktivieren_OnMouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as StartItemViewModel).MouseIsOverActivate = true;
            PopupAktivierenButton.IsOpen = true;
            // One arrow popup serves all four buttons, so each enter handler re-targets it before
            // opening it.
            PopupArrowLeft.PlacementTarget = ButtonAktivieren;
            PopupArrowLeft.IsOpen = true;
        }

        private void ButtonBlockieren_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // This handler alone checks the `DataContext` type before setting its flag.
            if (DataContext is StartItemViewModel)
                (DataContext as StartItemViewModel).MouseIsOverBlock = false;

            PopupBlockierenButton.IsOpen = false;
            // Leaving any button closes the shared arrow, whichever button it last pointed at.
            PopupArrowLeft.IsOpen = false;
        }

        private void ButtonBlockieren_OnMouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as StartItemViewModel).MouseIsOverBlock = true;
            PopupBlockierenButton.IsOpen = true;
            PopupArrowLeft.PlacementTarget = ButtonBlockieren;
            PopupArrowLeft.IsOpen = true;
        }

        private void ButtonDeaktivieren_OnMouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as StartItemViewModel).MouseIsOverDeactivate = false;
            PopupDeaktivierenButton.IsOpen = false;
            PopupArrowLeft.IsOpen = false;
        }

        private void ButtonDeaktivieren_OnMouseEnter(object sender, MouseEventArgs e)
        {
           (DataContext as StartItemViewModel).MouseIsOverDeactivate = true;
            PopupDeaktivierenButton.IsOpen = true;
            PopupArrowLeft.PlacementTarget = ButtonDeaktivieren;
            PopupArrowLeft.IsOpen = true;
        }

        private void ButtonDelayed_OnMouseLeave(object sender, MouseEventArgs e)
        {
            (DataContext as StartItemViewModel).MouseisOverDelayed = false;
            PopupDelayedButton.IsOpen = false;
            PopupArrowLeft.IsOpen = false;
        }

        private void ButtonDelayed_OnMouseEnter(object sender, MouseEventArgs e)
        {
            (DataContext as StartItemViewModel).MouseisOverDelayed = true;
            PopupDelayedButton.IsOpen = true;
            PopupArrowLeft.PlacementTarget = ButtonDelayed;
            PopupArrowLeft.IsOpen = true;
        }
    }
}
