/*
 * Declares the callback raised with a sender and the chosen StartUser.
 */
using StartupLogic;

namespace StartupStar.Controls
{
    public delegate void StartUserSelectionChangedHandler(object o, StartUser selectedLocation);
}
