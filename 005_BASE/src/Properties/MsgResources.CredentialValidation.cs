// Messages of the credential entry settings views (validation of the entry's own fields).
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class MsgResources
    {
        public static string ATrueKeyAccountMustBeSelected => "A True Key account must be selected.";
        /// <summary>
        /// AccountIsRequired and YouMustSelectAnAccount are separate keys with different wording.
        /// </summary>
        public static string AccountIsRequired => "The account is required.";
        public static string TheAPIKeyIsRequired => "The API key is required.";
        public static string TheCredentialEntryNameIsRequired => "The name of the credential entry is required.";
        public static string TheEmailAndPasswordAreRequired => "The e-mail and the password are required.";
        public static string ThePassphraseIsRequired => "The passphrase is required.";
        public static string YouMustSelectAnAccount => "You must select an account.";
    }
}
