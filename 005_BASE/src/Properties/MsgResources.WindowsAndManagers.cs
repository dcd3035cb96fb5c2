namespace Daldevel.RemoteDesktopManager.Properties
{
    // Messages of the client windows and managers.
    public static partial class MsgResources
    {
        public static string AGroupWithThisNameAlreadyExists => "A security group with this name already exists.";
        /// <summary>
        /// This key is separate from DoYouReallyWantToClearTheOfflineCache, which has different
        /// wording.
        /// </summary>
        public static string DoYouWantToClearTheOfflineCache => "Do you want to clear the offline cache?";
        public static string NoOfflineCacheFound => "No offline cache was found for this data source.";
        /// <summary>
        /// Takes one format argument, the user name.
        /// </summary>
        public static string UnableToSaveUserX => "Unable to save the user {0}.";
        public static string UnableToCreateTheEntryNoDataSourceIsOpen => "Unable to create the entry: no data source is open.";
    }
}
