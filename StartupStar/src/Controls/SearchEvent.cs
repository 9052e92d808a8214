/*
 * Declares a callback that receives a single string message.
 */
namespace StartupStar.Controls
{
    public delegate void SearchEvent(string message);
}
