namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Colour theme of the user interface (dashboards pick their icon colours from it).</summary>
    public enum Theme
    {
        Light = 0,
        Dark = 1,
    }
}
