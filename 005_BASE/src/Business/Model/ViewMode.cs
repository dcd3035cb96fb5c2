/*
 * Navigation pane views; every alias shares the value of one of the five views, so either name
 * selects the same pane and saves the same number.
 */
namespace Daldevel.RemoteDesktopManager
{
    // What the navigation pane shows.
    public enum ViewMode
    {
        Vault = 0,
        PersonalVault = 1,
        Favorites = 2,
        OpenedSessions = 3,
        MostRecentlyUsed = 4,

        Normal = Vault,
        Full = Vault,
        AllEntries = Vault,
        Private = PersonalVault,
        PersonalEntries = PersonalVault,
        Favorite = Favorites,
        ShowFavorites = Favorites,
        OpenedEntries = OpenedSessions,
        SessionHistory = MostRecentlyUsed,
        Local = PersonalVault,
    }
}
