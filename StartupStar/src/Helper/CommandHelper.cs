/*
 * Holds one shared instance of each of the four window commands (close, show, minimize, toggle
 * size). Being static readonly, each is created once per process and every user of the class gets
 * the same object.
 */
namespace StartupStar.Helper
{
    using MinoDor.ViewModel.Commands;
    using ViewModel.Commands;

    public static class CommandHelper
    {
        public static readonly CloseApplicationCommand CloseApplication = new CloseApplicationCommand();
        public static readonly ShowApplicationCommand ShowApplication = new ShowApplicationCommand();
        public static readonly MinimizeApplicationCommand MinimizeApplication = new MinimizeApplicationCommand();
        public static readonly ToggleApplicationSizeCommand ToggleApplication = new ToggleApplicationSizeCommand();
    }
}
