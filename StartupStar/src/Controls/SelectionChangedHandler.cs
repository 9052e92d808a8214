/*
 * Declares the callback raised with a sender and the chosen Status value.
 */
using StartupLogic;

namespace StartupStar.Controls
{
    public delegate void SelectionChangedHandler(object o,Status selectedStatus);
}
