namespace Daldevel.RemoteDesktopManager
{
    // The colour theme of the Linux client: the desktop's, or forced light or dark.
    public enum LinuxUITheme
    {
        System = 0,
        Light = 1,
        Dark = 2,
    }
}
