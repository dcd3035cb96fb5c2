// Names of the program's built-in SVG icons (entry types, VPN kinds, settings pages, dashboard panels).
// ImageResources.GetSvgRaw and GetSvg*Image draw them; any other name is a custom icon.
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SvgNames
    {
        /// <summary>
        /// Each value repeats its constant's name exactly. ImageResources reads every public static
        /// field of this class by reflection, so adding a constant here is all it takes for
        /// GetSvgRaw to accept that name and draw the rounded-square icon for it.
        /// </summary>
        public const string Accept = "Accept";
        public const string Advanced = "Advanced";
        public const string AppleVPN = "AppleVPN";
        public const string Asset = "Asset";
        public const string AzureBlobStorage = "AzureBlobStorage";
        public const string BeyondTrustPasswordSafe = "BeyondTrustPasswordSafe";
        public const string BoxNet = "BoxNet";
        public const string Certificates = "Certificates";
        public const string CheckIn = "CheckIn";
        public const string CheckOut = "CheckOut";
        public const string ChromeRemoteDesktop = "ChromeRemoteDesktop";
        public const string Cisco = "Cisco";
        public const string CustomField = "CustomField";
        public const string CustomVPN = "CustomVPN";
        public const string DOD = "DOD";
        public const string Delete = "Delete";
        public const string DellIDrac = "DellIDrac";
        public const string Description = "Description";
        public const string Events = "Events";
        public const string Existing = "Existing";
        public const string Expired = "Expired";
        public const string Expiring = "Expiring";
        /// <summary>
        /// Ftp and SFtp are distinct names: matching ignores case only, so "sftp" finds SFtp and
        /// "ftp" finds Ftp.
        /// </summary>
        public const string Ftp = "Ftp";
        public const string Gateway = "Gateway";
        public const string General = "General";
        public const string GoToAssist = "GoToAssist";
        public const string GoogleCloud = "GoogleCloud";
        public const string GoogleDrive = "GoogleDrive";
        /// <summary>
        /// The name chooses no colour. GetSvgSmallImage(SvgNames.Group) uses the fallback colour
        /// unless ImagePaletteType.Group is passed as well.
        /// </summary>
        public const string Group = "Group";
        public const string HPILo = "HPILo";
        public const string Home = "Home";
        public const string HomeManagement = "HomeManagement";
        public const string Host = "Host";
        /// <summary>
        /// HpRGS and HPILo mix case as declared; lookups would still accept any casing, and the
        /// generated title shows the caller's spelling.
        /// </summary>
        public const string HpRGS = "HpRGS";
        public const string Hub = "Hub";
        public const string HubPersonal = "HubPersonal";
        public const string HyperV = "HyperV";
        public const string ITerm = "ITerm";
        public const string Information = "Information";
        public const string IntelAMT = "IntelAMT";
        public const string InventoryReport = "InventoryReport";
        /// <summary>
        /// Jump and JumpDesktop are separate entries; a lookup must give the whole name, as no
        /// prefix match is done.
        /// </summary>
        public const string Jump = "Jump";
        public const string JumpDesktop = "JumpDesktop";
        public const string LinkExternal = "LinkExternal";
        public const string Log = "Log";
        public const string LogMeIn = "LogMeIn";
        public const string MicrosoftVPN = "MicrosoftVPN";
        public const string OneDrive = "OneDrive";
        public const string Options = "Options";
        public const string PCAnywhere = "PCAnywhere";
        public const string PasswordAnalyser = "PasswordAnalyser";
        public const string PasswordManagement = "PasswordManagement";
        public const string PlayList = "PlayList";
        public const string PortForward = "PortForward";
        public const string PowerShell = "PowerShell";
        public const string PrivateVaultRepository = "PrivateVaultRepository";
        public const string PrivilegedAccount = "PrivilegedAccount";
        public const string ProxyTunnel = "ProxyTunnel";
        public const string Refresh = "Refresh";
        public const string Report = "Report";
        public const string Roles = "Roles";
        public const string Root = "Root";
        /// <summary>
        /// Values must stay strings, because the reflection in ImageResources casts every public
        /// static field of this class to string when its type initialises.
        /// </summary>
        public const string SCP = "SCP";
        public const string SFtp = "SFtp";
        public const string SaveAs = "SaveAs";
        public const string SecurityPermissions = "SecurityPermissions";
        public const string SecuritySettings = "SecuritySettings";
        public const string SessionRecording = "SessionRecording";
        public const string SonicWall = "SonicWall";
        public const string Ssh = "Ssh";
        public const string SshTerminal = "SshTerminal";
        public const string SubConnection = "SubConnection";
        public const string TFTP = "TFTP";
        public const string TemporaryAccess = "TemporaryAccess";
        public const string UserInterface = "UserInterface";
        public const string Vault = "Vault";
        /// <summary>
        /// Removing or renaming a constant makes GetSvgRaw return null for the old name and
        /// GetSvg*Image fall back to a blank square.
        /// </summary>
        public const string WakeOnLan = "WakeOnLan";
    }
}
