namespace Daldevel.RemoteDesktopManager
{
    /// <summary>Whose opened sessions the navigation's opened sessions view lists.</summary>
    public enum OpenedConnectionSource
    {
        /// <summary>The sessions opened in this application.</summary>
        Local = 0,
    }
}
