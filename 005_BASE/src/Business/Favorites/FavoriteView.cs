namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Which favorites a view shows.</summary>
    public enum FavoriteView
    {
        All,
        AllViewTypeSorted,
        Current,
        Shared,
        LocalLegacy,
        UIViewMenu
    }
}
