namespace RemoteDesktopManager.AddOn
{
    /// <summary>
    /// How the program learns that a session of a type has ended, so that its connection log entry can be closed:
    /// not at all, when the session's tab or window closes, when it loses focus, when its process exits.
    /// </summary>
    public enum ConnectionLogCloseMode
    {
        None = 0,
        Supported = 1,
        Focus = 2,
        Process = 3,
        External = 4,
        CloseLogWhenConnectionExit = 5,
    }
}
