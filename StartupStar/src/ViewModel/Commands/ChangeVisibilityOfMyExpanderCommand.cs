/*
 * Flips a MyExpander's DetailsVisibility flag. It works either as a bindable relay command or
 * through the static Execute, which sends the call to one shared instance created with the type.
 */
using AbCommons.Commands;
using StartupStar.View.Controls.General;

namespace StartupStar.ViewModel.Commands
{
    internal class ChangeVisibilityOfMyExpanderCommand : RelayCommandGeneric<MyExpander>
    {
        public ChangeVisibilityOfMyExpanderCommand() : base(ChangeVisibility)
        {
        }

        static void ChangeVisibility(MyExpander e)
        {
            e.DetailsVisibility = !e.DetailsVisibility;
        }

        public static void Execute(MyExpander e)
        {
            myExpanderCommand.Execute(e);
        }

        private static RelayCommandGeneric<MyExpander> myExpanderCommand = new ChangeVisibilityOfMyExpanderCommand();
    }
}
