// Messages of the client's actions (deleting, exiting, access requests).
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class MsgResources
    {
        public static string AreYouSureYouWantToExit => "Are you sure you want to exit?";
        public static string DoYouReallyWantToClearTheOfflineCache => "Do you really want to clear the offline cache?";
        public static string DoYouWantToSaveTheChangesToX => "Do you want to save the changes to {0}?";
        public static string DoYouReallyWantToDeleteTheXSelectedEntries => "Do you really want to delete the {0} selected entries?";
        public static string PasswordCopiedToClipboard => "Password copied to the clipboard.";
        public static string SomeSessionsAreStillOpenedDoYouWantToExit => "Some sessions are still opened. Do you want to exit?";
        public static string ThereIsNoAccessRequest => "There is no access request.";
    }
}
