namespace Daldevel.RemoteDesktopManager
{
    // How the offline copy of a data source is protected: the default key, a key tied to this computer and user
    // (enhanced), or a password the user types.
    public enum OfflineSecurity
    {
        Default,
        Enhanced,
        Password,

        // No encryption key: the offline cache is not protected.
        None,

        // One key for the caches of all data sources (the program's default one).
        AllDataSources = Default,

        // A key per data source, made with the user's offline password.
        SpecificDataSources = Password,
    }
}
