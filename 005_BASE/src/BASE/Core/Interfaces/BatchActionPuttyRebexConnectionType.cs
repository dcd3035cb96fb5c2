namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The kind of entry a PuTTY entry becomes when the batch action converts it to the built-in terminal.</summary>
    public enum BatchActionPuttyRebexConnectionType
    {
        SshShell = 0,
        Telnet = 1,
    }
}
