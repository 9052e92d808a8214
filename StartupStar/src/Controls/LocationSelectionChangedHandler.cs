/*
 * Declares the callback raised with a sender and the chosen Location.
 */
using StartupLogic;

namespace StartupStar.Controls
{
    public delegate void LocationSelectionChangedHandler(object o, Location selectedLocation);
}
