// Display names of the entry types written by the type descriptors (sessions, folders, documents, data entries,
// credentials, session tools, reports, notifications).
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class BusinessResources
    {
        /// <summary>
        /// The protocols PuTTY handles are part of the label itself. Changing this text changes
        /// only what is displayed.
        /// </summary>
        public static string ConnectionType_Putty => "PuTTY (SSH, Telnet, rlogin, raw)";
        public static string CredentialType_ApiKey => "API key";
        public static string CredentialType_AppleKeychain => "Apple Keychain";
        public static string CredentialType_Bitwarden => "Bitwarden";
        public static string CredentialType_Firefox => "Firefox";
        public static string CredentialType_GoogleChrome => "Google Chrome";
        public static string CredentialType_PasswordVaultManager => "Password Vault Manager";
        public static string CredentialType_WindowsVault => "Windows Credential Manager";
        public static string DataEntryType_CreditCard => "Credit card";
        public static string DataEntryType_CryptoColdStorage => "Crypto cold storage";
        /// <summary>
        /// The three built-in editor document kinds differ only in their leading word.
        /// </summary>
        public static string DocumentType_HtmlEditor => "HTML (built-in editor)";
        public static string DocumentType_TextPlain => "Text (built-in editor)";
        public static string DocumentType_TextRtf => "Rich text (built-in editor)";
        public static string SessionToolType_AppleScript => "AppleScript";
        public static string SessionToolType_AutoHotKey => "AutoHotkey";
        public static string SessionToolType_AutoIT => "AutoIt";
        public static string SessionToolType_CommandLine => "Command line";
        public static string SessionToolType_DatabaseQuery => "Database query";
        public static string SessionToolType_JitbitMacroRecorder => "Jitbit Macro Recorder";
        public static string SessionToolType_Macro => "Typing macro";
        public static string SessionToolType_PSExec => "PsExec";
        /// <summary>
        /// Remote and local PowerShell are separate types. The word in parentheses is all that
        /// tells their names apart.
        /// </summary>
        public static string SessionToolType_PowerShell => "PowerShell (remote)";
        public static string SessionToolType_PowerShellLocal => "PowerShell (local)";
        public static string SessionToolType_SSHCommandLine => "SSH command";
        public static string SessionToolType_Template => "Template";
        public static string SessionToolType_VBScript => "VBScript";
        public static string SessionToolType_WMI => "WMI";
        public static string SessionToolType_Wasp => "WASP";
        /// <summary>
        /// This is a log text placed among the type names. Callers find it by its name, not by the
        /// file it is in.
        /// </summary>
        public static string ConnectionLogMessage_PasswordViewed => "Password viewed";
        /// <summary>
        /// The key says Connection but the text reads "Entries".
        /// </summary>
        public static string ReportType_Connection => "Entries";
        public static string ReportType_CredentialEntryUsage => "Credential entry usage";
        public static string ReportType_VPNEntryUsage => "VPN entry usage";
    }
}
