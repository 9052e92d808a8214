/*
 * Declares the callback reporting a toggle control and its new checked state.
 */
namespace StartupStar.Controls
{
    public delegate void OnCheckedChanged(ToggleButtonUserControl userControl,bool newCheckedState);
}
