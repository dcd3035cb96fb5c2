namespace Daldevel.RemoteDesktopManager.Properties
{
    // Texts of the services.
    public static partial class UIResources
    {
        /// <summary>
        /// Same texts as butYes and butNo, but kept as separate keys for labels.
        /// </summary>
        public static string lblYes => "Yes";
        public static string lblNo => "No";
        public static string lblDownload => "Download";
    }
}
