namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class SvgNames
    {
        /// <summary>
        /// This is const, so callers hold a compiled-in copy of the value.
        /// </summary>
        public const string SyncAmazonEC2 = "SyncAmazonEC2";
    }
}
