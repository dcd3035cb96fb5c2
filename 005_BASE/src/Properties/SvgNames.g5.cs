// Icons of the entry types the type descriptors (sessions, folders, documents, data entries, credentials, session tools) name.
namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SvgNames
    {
        public const string AppleRemoteDesktop = "AppleRemoteDesktop";
        public const string Putty = "Putty";
        public const string RDP = "RDP";
        public const string TeamViewer = "TeamViewer";
        public const string VNC = "VNC";
        public const string Wayk = "Wayk";
        public const string WebBrowser = "WebBrowser";
    }
}
