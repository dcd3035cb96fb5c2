/*
 * Holds the SSH/Telnet terminal settings of an entry: host and credentials, port forwards, a
 * proxy, and an SSH gateway with its own credentials and private key. The gateway key lives in six
 * flat properties. ToSSHGatewayPrivateKey gathers them into a new DataPrivateKey, and
 * SetSSHGatewayPrivateKey spreads one back or clears them, so a key field added to one method must
 * be added to the other.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// SSH / Telnet terminal settings of an entry: <see cref="Connection.Terminal"/> (also <see cref="Connection.TerminalMac"/>).
    /// </summary>
    public partial class TerminalConnection : BasePrivateKeySettings
    {
        /// <summary>
        /// Seeds both HostPort and SSHGatewayPort; ProxyHostPort has no initializer and starts at
        /// 0.
        /// </summary>
        public const int DefaultSshPort = 22;

        // Host
        public string Host { get; set; }

        public int HostPort { get; set; } = DefaultSshPort;

        public string Username { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public bool AlwaysAskForPassword { get; set; }

        /// <summary>
        /// Starts as an empty array, so a new object can be enumerated without a null check; the
        /// setter still accepts null.
        /// </summary>
        public PortForward[] PortForwards { get; set; } = new PortForward[0];

        // Proxy
        public ProxyMode ProxyMode { get; set; } = ProxyMode.None;

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string LinkedProxyID { get; set; } = string.Empty;

        public TelnetTerminalProxyType ProxyType { get; set; } = TelnetTerminalProxyType.None;

        public string ProxyHost { get; set; }

        public int ProxyHostPort { get; set; }

        public string ProxyUsername { get; set; }

        public string ProxyPassword { get; set; }

        public bool ProxyPromptForPassword { get; set; }

        public TelnetTerminalDnsLookupType ProxyDnsLookupType { get; set; } = TelnetTerminalDnsLookupType.Auto;

        // SSH gateway
        public bool UseSSHGateway { get; set; }

        public string SSHGatewayHost { get; set; }

        public int SSHGatewayPort { get; set; } = DefaultSshPort;

        public string SSHGatewayUsername { get; set; }

        public string SSHGatewayPassword { get; set; }

        /// <summary>
        /// None by default, so the gateway uses no credential source until one is chosen.
        /// </summary>
        public ToolCredentialSource SSHGatewayCredentialSource { get; set; } = ToolCredentialSource.None;

        public string SSHGatewayCredentialConnectionID { get; set; }

        public string SSHGatewayCredentialConnectionGroup { get; set; }

        public string SSHGatewayCredentialDynamicValue { get; set; }

        public string SSHGatewayCredentialDynamicDescription { get; set; }

        public PrivateKeyType SSHGatewayPrivateKeyType { get; set; } = PrivateKeyType.NoPrivateKey;

        public string SSHGatewayPrivateKeyConnectionID { get; set; }

        public string SSHGatewayPrivateKeyFileName { get; set; }

        public string SSHGatewayPrivateKeyData { get; set; }

        public string SSHGatewayPrivateKeyPassPhrase { get; set; }

        /// <summary>
        /// Defaults to true, the same value SetSSHGatewayPrivateKey restores when it clears the
        /// key.
        /// </summary>
        public bool SSHGatewayPrivateKeyPromptForPassPhrase { get; set; } = true;

        /// <summary>
        /// The private key used to log in the SSH gateway.
        /// </summary>
        public DataPrivateKey ToSSHGatewayPrivateKey()
        {
            // Builds a new object on each call. Editing the returned key does not change these
            // settings until it is passed to SetSSHGatewayPrivateKey.
            return new DataPrivateKey
            {
                PrivateKeyType = SSHGatewayPrivateKeyType,
                PrivateKeyConnectionID = SSHGatewayPrivateKeyConnectionID,
                PrivateKeyFileName = SSHGatewayPrivateKeyFileName,
                PrivateKeyData = SSHGatewayPrivateKeyData,
                PrivateKeyPassPhrase = SSHGatewayPrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = SSHGatewayPrivateKeyPromptForPassPhrase,
            };
        }

        /// <summary>
        /// Stores the private key used to log in the SSH gateway; a null key clears it.
        /// </summary>
        public void SetSSHGatewayPrivateKey(DataPrivateKey dataPrivateKey)
        {
            // A null key puts the six fields back to the state of a new object: NoPrivateKey, null
            // strings, and prompting for the passphrase.
            if (dataPrivateKey == null)
            {
                SSHGatewayPrivateKeyType = PrivateKeyType.NoPrivateKey;
                SSHGatewayPrivateKeyConnectionID = null;
                SSHGatewayPrivateKeyFileName = null;
                SSHGatewayPrivateKeyData = null;
                SSHGatewayPrivateKeyPassPhrase = null;
                SSHGatewayPrivateKeyPromptForPassPhrase = true;
                return;
            }

            // Copies field by field, so later changes to dataPrivateKey do not reach these
            // settings.
            SSHGatewayPrivateKeyType = dataPrivateKey.PrivateKeyType;
            SSHGatewayPrivateKeyConnectionID = dataPrivateKey.PrivateKeyConnectionID;
            SSHGatewayPrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            SSHGatewayPrivateKeyData = dataPrivateKey.PrivateKeyData;
            SSHGatewayPrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            SSHGatewayPrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
        }
    }
}
