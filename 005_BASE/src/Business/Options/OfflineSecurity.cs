namespace Daldevel.RemoteDesktopManager
{
    // How the offline copy of a data source is protected: the default key, a key tied to this computer and user
    // (enhanced), or a password the user types.
    public enum OfflineSecurity
    {
        Default,
        Enhanced,
        Password
    }
}
