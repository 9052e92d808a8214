/*
 * Six folder names as enum values, implicitly numbered zero to five.
 */
namespace StartupStar.Helper
{
    public enum KnownFolder
    {
        Contacts,
        Downloads,
        Favorites,
        Links,
        SavedGames,
        SavedSearches
    }
}
