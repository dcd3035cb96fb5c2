namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Names of outside applications the entry types refer to by name.</summary>
    public static class DaldevelApplication
    {
        /// <summary>The desktop's file manager (opened with xdg-open on Linux).</summary>
        public const string EXPLORER_APPLICATION_NAME = "File manager";
    }
}
