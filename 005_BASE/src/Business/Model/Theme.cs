namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Colour theme of the program's windows and of the HTML pages it shows.</summary>
    public enum Theme
    {
        Light = 0,
        Dark = 1,
    }
}
