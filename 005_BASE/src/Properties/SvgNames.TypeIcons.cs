// Icons of the entry types the type descriptors (sessions, folders, documents, data entries, credentials, session tools) name.
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SvgNames
    {
        /// <summary>
        /// The values equal the member names. All SvgNames files form one class, so names must be
        /// unique across them.
        /// </summary>
        public const string Putty = "Putty";
        public const string CredentialApiKey = "CredentialApiKey";
        public const string CredentialAppleKeychain = "CredentialAppleKeychain";
        public const string CredentialBitwarden = "CredentialBitwarden";
        public const string CredentialFirefox = "CredentialFirefox";
        public const string CredentialGoogleChrome = "CredentialGoogleChrome";
        public const string CredentialKeePass = "CredentialKeePass";
        public const string CredentialPasswordVaultManager = "CredentialPasswordVaultManager";
        public const string CredentialWindowsVault = "CredentialWindowsVault";
        public const string DataEntryCreditCard = "DataEntryCreditCard";
        public const string DataEntryCryptoColdStorage = "DataEntryCryptoColdStorage";
        /// <summary>
        /// Document icons are named HtmlDocument, RtfDocument and TextDocument, not after the
        /// DocumentType_ keys.
        /// </summary>
        public const string HtmlDocument = "HtmlDocument";
        public const string RtfDocument = "RtfDocument";
        public const string SessionToolAppleScript = "SessionToolAppleScript";
        public const string SessionToolAutoHotKey = "SessionToolAutoHotKey";
        public const string SessionToolAutoIT = "SessionToolAutoIT";
        public const string SessionToolCommandLine = "SessionToolCommandLine";
        public const string SessionToolDatabaseQuery = "SessionToolDatabaseQuery";
        public const string SessionToolJitbitMacroRecorder = "SessionToolJitbitMacroRecorder";
        public const string SessionToolMacro = "SessionToolMacro";
        public const string SessionToolPSExec = "SessionToolPSExec";
        public const string SessionToolPowerShell = "SessionToolPowerShell";
        public const string SessionToolPowerShellLocal = "SessionToolPowerShellLocal";
        public const string SessionToolSSHCommandLine = "SessionToolSSHCommandLine";
        public const string SessionToolTemplate = "SessionToolTemplate";
        public const string SessionToolVBScript = "SessionToolVBScript";
        public const string SessionToolWMI = "SessionToolWMI";
        public const string SessionToolWasp = "SessionToolWasp";
        public const string TextDocument = "TextDocument";
    }
}
