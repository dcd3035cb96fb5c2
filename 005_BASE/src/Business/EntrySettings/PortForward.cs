namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One port forwarded by an SSH terminal or tunnel: local Source:SourcePort to Destination:DestinationPort.
    /// </summary>
    public class PortForward : BaseEntrySettings
    {
        public string Source { get; set; } = "localhost";

        public int SourcePort { get; set; }

        public string Destination { get; set; }

        public int DestinationPort { get; set; }
    }
}
