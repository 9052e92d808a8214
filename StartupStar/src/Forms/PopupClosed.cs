/*
 * Declares the close callback carrying the popup, its ItemModel and FirewallResult.
 */
using StartupStarLogic;

namespace StartupStar.Forms
{
    public delegate void PopupClosed(PopupUserControl popup,ItemModel model,FirewallResult result);
}
