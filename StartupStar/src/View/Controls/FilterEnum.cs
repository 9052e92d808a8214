/*
 * Four filter values; All is the default zero value.
 */
namespace StartupStar.View.Controls
{
    public enum FilterEnum
    {
        All, Activate, Deaktivate, Delayed
    }
}
