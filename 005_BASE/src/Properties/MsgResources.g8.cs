namespace Daldevel.RemoteDesktopManager.Properties
{
    // Messages of the client windows and managers (group g8).
    public static partial class MsgResources
    {
        public static string DoYouWantToClearTheOfflineCache => "Do you want to clear the offline cache?";
        public static string NoOfflineCacheFound => "No offline cache was found for this data source.";
    }
}
