// Messages of the client's actions (deleting, exiting, access requests).
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class MsgResources
    {
        /// <summary>
        /// All MsgResources files are one partial class, so member names must be unique across
        /// every file.
        /// </summary>
        public static string TheProtectedSettingsWereEncryptedAgain => "The settings protected by the application password were encrypted again.";
        public static string AreYouSureYouWantToExit => "Are you sure you want to exit?";
        public static string DoYouReallyWantToClearTheOfflineCache => "Do you really want to clear the offline cache?";
        /// <summary>
        /// {0} is filled by string.Format: with "Server1" it reads "Do you want to save the changes
        /// to Server1?".
        /// </summary>
        public static string DoYouWantToSaveTheChangesToX => "Do you want to save the changes to {0}?";
        /// <summary>
        /// With 3 as the argument it reads "delete the 3 selected entries".
        /// </summary>
        public static string DoYouReallyWantToDeleteTheXSelectedEntries => "Do you really want to delete the {0} selected entries?";
        public static string PasswordCopiedToClipboard => "Password copied to the clipboard.";
        public static string SomeSessionsAreStillOpenedDoYouWantToExit => "Some sessions are still opened. Do you want to exit?";
        public static string YourSubscriptionHasExpired => "Your subscription has expired.";
        public static string SynchronizeOfflineChanges => "Synchronize the offline changes";
        public static string TheCertificateOfXIsNotTrustedDoYouWantToContinue => "The certificate of {0} is not trusted. Do you want to continue?";
        public static string ThePasswordsDoNotMatch => "The passwords do not match.";
        /// <summary>
        /// This text has a single {0}. A literal brace added to any of these texts must be written
        /// as {{ or }}.
        /// </summary>
        public static string XCanOnlyBeBrowsedWithAOnePasswordWebAccount => "The 1Password vault {0} cannot be browsed here; use a 1Password web account to pick an entry.";
        public static string TheUrlXIsInvalid => "The URL {0} is not valid.";
        public static string ThereIsNoAccessRequest => "There is no access request.";
    }
}
