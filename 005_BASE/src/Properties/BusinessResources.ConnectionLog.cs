namespace Daldevel.RemoteDesktopManager.Properties
{
    // Log texts of the services.
    public static partial class BusinessResources
    {
        /// <summary>
        /// These log texts are fixed English strings, so they never vary with the current culture.
        /// </summary>
        public static string ConnectionLogMessage_UserNameCopied => "User name copied";
        public static string ConnectionLogMessage_DomainCopied => "Domain copied";
        public static string ConnectionLogMessage_PasswordCopied => "Password copied";
        public static string ConnectionLogMessage_CredentialsSuppliedToBrowser => "Credentials supplied to the browser extension";
        public static string ConnectionLogMessage_CredentialsUsedForWebLogin => "Credentials used for a web sign-in";
        /// <summary>
        /// Takes one format argument: string.Format with "PuTTY" gives "Credentials used by
        /// 'PuTTY'". A literal brace added here would need doubling.
        /// </summary>
        public static string ConnectionLogMessage_CredentialsUsedByX => "Credentials used by '{0}'";
    }
}
