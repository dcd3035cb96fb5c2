// Display names of the entry types written by the type descriptors (sessions, folders, documents, data entries,
// credentials, session tools, reports, notifications).
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static partial class BusinessResources
    {
        public static string ConnectionType_Putty => "PuTTY (SSH, Telnet, rlogin, raw)";
        public static string ConnectionType_TeamViewer => "TeamViewer";
    }
}
