namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Wayk Now settings of an entry: <see cref="Connection.Wayk"/>.</summary>
    public class WaykConnection : BaseEntrySettings
    {
        public const string PublicDenAddress = "wss://den.wayk.net";

        public string Host { get; set; }

        /// <summary>Port; 0 means the default port.</summary>
        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public WaykAuthType PreferredAuthType { get; set; } = WaykAuthType.Password;

        public WaykQualityMode QualityMode { get; set; } = WaykQualityMode.Default;

        public WaykDenSource WaykDenSource { get; set; } = WaykDenSource.WaykPublicDen;

        public bool UseWaykDen { get; set; } = true;

        public string DenAddress { get; set; } = PublicDenAddress;
    }

    /// <summary>TeamViewer settings of an entry: <see cref="Connection.TeamViewer"/>.</summary>
    public class TeamViewerConnection : BaseEntrySettings
    {
        /// <summary>TeamViewer ID of the remote computer.</summary>
        public string ID { get; set; }

        public string Password { get; set; }

        public bool PromptForPassword { get; set; }

        public TeamViewerConnectionType ConnectionType { get; set; } = TeamViewerConnectionType.RemoteControl;

        /// <summary>Seconds to wait for TeamViewer to start.</summary>
        public int WaitTime { get; set; }
    }

    /// <summary>Remote commands (remote tools) settings of an entry: <see cref="Connection.RemoteCommand"/>.</summary>
    public class RemoteCommandConnection : BaseEntrySettings
    {
        public RemoteCommandMode Mode { get; set; } = RemoteCommandMode.DataSource;

        /// <summary>Server of the custom server mode.</summary>
        public string Host { get; set; }

        /// <summary>Port of the custom server; 0 means the default port.</summary>
        public int Port { get; set; }

        /// <summary>ID of the proxy entry of the default server mode.</summary>
        public string ProxyConnectionID { get; set; }
    }
}
