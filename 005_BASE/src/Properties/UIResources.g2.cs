namespace Daldevel.RemoteDesktopManager.Properties
{
    // Texts of the services (group g2).
    public static partial class UIResources
    {
        public static string lblYes => "Yes";
        public static string lblNo => "No";
        public static string lblDownload => "Download";
    }
}
