namespace Daldevel.RemoteDesktopManager.Properties
{
    // Messages of the services.
    public static partial class MsgResources
    {
        public static string TheMasterKeyIsInvalid => "The master key is invalid.";
        public static string NothingToCopy => "There is nothing to copy.";
        public static string UnableToDisconnectFromTheSonicWallVPN => "Unable to disconnect from the SonicWall VPN.";
        /// <summary>
        /// {0} sits inside the parentheses: formatting with "x" gives "A new version (x) is
        /// available.".
        /// </summary>
        public static string ANewVersionXIsAvailable => "A new version ({0}) is available.";
        public static string YouHaveTheLatestVersion => "You have the latest version.";
        /// <summary>
        /// The reason is part of this text, so callers do not add one.
        /// </summary>
        public static string UnableToCheckForUpdates => "Unable to check for updates: the update server could not be reached.";
        public static string TheAuthAnvilPasswordServerCouldNotBeReached => "The AuthAnvil Password Server could not be reached.";
    }
}
