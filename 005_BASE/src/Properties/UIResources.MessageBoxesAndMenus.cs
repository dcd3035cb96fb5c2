// Texts of the client's message boxes and menus.
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class UIResources
    {
        /// <summary>
        /// The prefix follows the widget kind (but, chk, gb, lbl), and the whole name is the key
        /// that ResourceLookup searches.
        /// </summary>
        public static string butClear => "Clear";
        public static string butResendCode => "Send the code again";
        public static string chkRememberThisDevice => "Remember this device";
        public static string chkUseCredentialsFromTemplate => "Use the credentials of the template";
        public static string gbDataSource => "Data source";
        public static string gbReports => "Reports";
        public static string gbVariables => "Variables";
        public static string lblApplicationID => "Application ID";
        public static string lblCertificateThumbprint => "Certificate thumbprint";
        public static string lblConfirmPassword => "Confirm password";
        public static string lblFileName => "File name";
        public static string lblLogin => "Log in";
        public static string lblOrganizationID => "Organization ID";
        public static string lblReason => "Reason";
        public static string lblPrivateVaultKey => "Private vault key";
        /// <summary>
        /// butYes and butNo repeat the texts of lblYes and lblNo, but they are separate keys and
        /// must be edited separately.
        /// </summary>
        public static string butNo => "No";
        public static string butYes => "Yes";
        public static string chkDontShowThisMessageAgain => "Don't show this message again";
    }
}
