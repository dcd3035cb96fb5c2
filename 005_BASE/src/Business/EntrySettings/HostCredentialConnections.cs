namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Host entry settings: <see cref="Connection.HostDetails"/>.</summary>
    public class HostConnection : BaseEntrySettings
    {
        public string Host { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }
    }

    /// <summary>Intel AMT settings of an entry: <see cref="Connection.Intel"/>.</summary>
    public class IntelAMTConnection : BaseEntrySettings
    {
        public string Host { get; set; }

        /// <summary>Port; 0 means the default AMT port.</summary>
        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }

    /// <summary>PowerShell remoting settings of an entry: <see cref="Connection.PowerShell"/>.</summary>
    public class PowerShellConnection : BaseEntrySettings
    {
        public string Host { get; set; }

        /// <summary>Port; 0 means the default remoting port.</summary>
        public int Port { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>Command run once connected.</summary>
        public string Command { get; set; }
    }

    /// <summary>Hyper-V console settings of an entry: <see cref="Connection.HyperV"/>.</summary>
    public class HyperVConnection : BaseEntrySettings
    {
        /// <summary>Hyper-V server.</summary>
        public string Host { get; set; }

        /// <summary>Virtual machine on the server.</summary>
        public string MachineName { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }
    }

    /// <summary>Proxy tunnel settings of an entry: <see cref="Connection.ProxyTunnel"/>.</summary>
    public class ProxyTunnelConnection : BaseEntrySettings
    {
        public ProxyTunnelType ProxyType { get; set; } = ProxyTunnelType.SOCKS5;

        /// <summary>Proxy server.</summary>
        public string ProxyHost { get; set; }

        public int ProxyPort { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>Host reached through the proxy.</summary>
        public string Host { get; set; }

        public int Port { get; set; }

        /// <summary>Local end of the tunnel.</summary>
        public string LocalHost { get; set; } = "localhost";

        public int LocalPort { get; set; }
    }

    /// <summary>Inventory report settings of an entry: <see cref="Connection.InventoryReport"/>.</summary>
    public class InventoryReportConnection : BaseEntrySettings
    {
        public string Host { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }
    }

    /// <summary>Active Directory console settings of an entry: <see cref="Connection.ActiveDirectoryConsole"/>.</summary>
    public class ActiveDirectoryConsoleConnection : BaseEntrySettings
    {
        /// <summary>Domain controller.</summary>
        public string Host { get; set; }
    }

    /// <summary>Symantec pcAnywhere settings of an entry: <see cref="Connection.PCAnywhere"/>.</summary>
    public class PCAnywhereConnection : BaseEntrySettings
    {
        public string Host { get; set; }

        /// <summary>pcAnywhere connection file (.chf).</summary>
        public string FileName { get; set; }
    }

    /// <summary>HP Remote Graphics settings of an entry: <see cref="Connection.HpRGS"/>.</summary>
    public class HpRGSConnection : BaseEntrySettings
    {
        public string Server { get; set; }
    }

    /// <summary>iTerm settings of an entry: <see cref="Connection.ITerm"/>.</summary>
    public class ITermConnection : BaseEntrySettings
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>GoToAssist settings of an entry: <see cref="Connection.GotoAssist"/>.</summary>
    public class GoToAssistConnection : BaseEntrySettings
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }
}
