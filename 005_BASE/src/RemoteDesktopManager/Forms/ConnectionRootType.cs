namespace Daldevel.RemoteDesktopManager
{
    // The root under which a folder is looked for when a folder is selected by name.
    public enum ConnectionRootType
    {
    }
}
