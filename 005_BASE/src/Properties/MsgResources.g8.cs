namespace Daldevel.RemoteDesktopManager.Properties
{
    // Messages of the client windows and managers (group g8).
    public static partial class MsgResources
    {
        public static string AGroupWithThisNameAlreadyExists => "A security group with this name already exists.";
        public static string DoYouWantToClearTheOfflineCache => "Do you want to clear the offline cache?";
        public static string NoOfflineCacheFound => "No offline cache was found for this data source.";
        public static string SubscriptionExpiresOnX => "The subscription expires on {0}.";
        public static string UnableToSaveUserX => "Unable to save the user {0}.";
        public static string UpgradesExpireOnX => "Free upgrades end on {0}.";
        public static string XDaysRemainingInTheTrial => "{0} days remaining in the trial.";
        public static string YourLicenseExpiresSoon => "Your license expires soon.";
        public static string YourLicenseHasExpired => "Your license has expired.";
    }
}
