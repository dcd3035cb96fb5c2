/*
 * Maps the generic host, port, credential and private-key operations onto the Terminal section of
 * a Connection and declares the type's capabilities. Getters read Terminal directly, while setters
 * ignore a null connection and a negative port. Host and port are joined into one string for
 * GetHostWithPort and GetParameter, and split back in SetHostWithPort through the helper service.
 * PreparePrivateKey turns an indirect key reference into key fields on Terminal, or into a user
 * name and password for a Secret Server entry, and GetPrivateKey builds its key from those fields.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSshShellConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Returned by GetDefaultPort for every connection, whatever port is stored.
        /// </summary>
        public const int SSHDefaultPort = 22;


        /// <summary>
        /// Besides embedded-only use, pre-connect and private keys, this type turns on ping,
        /// network scan, embedded reconnect, session recording and PAM credentials.
        /// </summary>
        public NativeSshShellConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_SSHShell, ConnectionType.NativeSshShell, SvgNames.SshTerminal)
        {
            this.SupportEmbedded = true;
            this.SupportPreConnect = true;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.Process;
            this.SupportPrivateKey = true;
            this.SupportPing = true;
            this.SupportNoCredentialLogon = true;
            this.SupportNetworkScan = true;
            this.ConnectionCategory = ConnectionCategory.Protocols;
            this.ConnectionSubCategory = ConnectionRemoteConnectionCategory.SSH;
            this.SupportReconnectEmbedded = true;
            this.IsGeneral = true;
            this.SupportSessionRecording = true;
            this.SupportPAMCredential = true;
            this.SupportExternal = false;
        }


        /// <summary>
        /// Returns a new array on each get, so changes a caller makes do not carry over.
        /// </summary>
        public override string[] Keywords
        {
            get
            {
                return new string[] { "PUTTY", "SSH", "SHELL" };
            }
        }

        /// <summary>
        /// Ignores the connection and always answers 22; the stored Terminal.HostPort is read by
        /// GetHostPort instead.
        /// </summary>
        public override int GetDefaultPort(Connection connection)
        {
            return SSHDefaultPort;
        }

        /// <summary>
        /// The getters have no null guard, so a null connection throws NullReferenceException.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Terminal.Host;
        }

        public override string GetHostDomain(Connection connection)
        {
            return connection.Terminal.Domain;
        }


        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection.Terminal.Password;
        }

        public override int GetHostPort(Connection connection)
        {
            return connection.Terminal.HostPort;
        }

        public override string GetHostUserName(Connection connection)
        {
            return connection.Terminal.Username;
        }

        /// <summary>
        /// Adds ":port" only for a positive port: port 22 gives "host:22", and port 0 gives "host".
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            int port = this.GetHostPort(connection);
            string portStr = port > 0 ? ":" + port.ToString() : string.Empty;
            return this.GetHost(connection) + portStr;
        }

        public override string GetParameter(Connection connection)
        {
            return GetHostWithPort(connection);
        }


        /// <summary>
        /// Returns null unless the connection exists and is NativeSshShell.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection != null && connection.ConnectionType == ConnectionType.NativeSshShell)
                return connection.Terminal.ToPrivateKey();

            return null;
        }



        /// <summary>
        /// The switch picks the store from PrivateKeyType, shared for Connection and private for
        /// PrivateConnection, keyed by PrivateKeyConnectionID. Other types do no lookup, and a
        /// failed lookup leaves the connection unchanged.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            Connection privateKeyConnection = null;
            switch (connection.Terminal.PrivateKeyType)
            {
                case PrivateKeyType.Connection:
                    privateKeyConnection = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
                    break;
                case PrivateKeyType.PrivateConnection:
                    privateKeyConnection = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
                    break;
            }
            if (privateKeyConnection != null)
            {
                // A Secret Server entry in ActiveMessage mode is resolved to credentials with the
                // execute message. Only the user name and password change; the Terminal key fields
                // do not.
                if (privateKeyConnection.ConnectionType == ConnectionType.SecretServerEntry && privateKeyConnection.Credentials.CredentialType == CredentialResolverConnectionType.SecretServer && privateKeyConnection.Credentials.SecretServerCredentialMode == SecretServerCredentialMode.ActiveMessage)
                {
                    // Overrides are applied to a copy rather than to the object the lookup
                    // returned.
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.Clone, true);

                    var credential = CredentialTypeManager.ResolveCredentials(privateKeyConnection, connection, CredentialRepositoryDestination.Connection, CredentialResolveMode.WithExecuteMessage);
                    // A null result ends the method with nothing changed, and empty values never
                    // overwrite existing ones.
                    if (credential == null) return;
                    if (!string.IsNullOrEmpty(credential.UserName))
                        connection.HostUserName = credential.UserName;
                    if (!string.IsNullOrEmpty(credential.Password))
                        connection.HostPassword = credential.Password;
                }
                else
                {
                    privateKeyConnection = privateKeyConnection.Copy();
                    ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.Clone, true);
                    // PrivateKeyType takes the source's type, so the reference is replaced. A
                    // repeated call looks up again only if the source itself is of type Connection
                    // or PrivateConnection.
                    connection.Terminal.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                    connection.Terminal.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                    connection.Terminal.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                    connection.Terminal.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                    connection.Terminal.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                    // Override credentials go to the connection-level HostUserName and
                    // HostPassword, and only when they are non-empty.
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                        connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                    if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                        connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                }
            }
            else if (connection.Terminal.PrivateKeyType == PrivateKeyType.ActiveMessage)
            {
                var activeMessagePrivateKeyConnection = TemplateService.CreateMyPersonalPrivateKey(false);
                connection.Terminal.PrivateKeyType = activeMessagePrivateKeyConnection.Credentials.PrivateKeyType;
                connection.Terminal.PrivateKeyData = activeMessagePrivateKeyConnection.Credentials.PrivateKeyData;
                connection.Terminal.PrivateKeyFileName = activeMessagePrivateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Terminal.PrivateKeyPassPhrase = activeMessagePrivateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Terminal.PrivateKeyPromptForPassPhrase = activeMessagePrivateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.HostUserName = activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                if (!string.IsNullOrEmpty(activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.HostPassword = activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverridePassword;
            }
        }


        /// <summary>
        /// Setters do nothing for a null connection.
        /// </summary>
        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            connection.Terminal.Host = host;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
                return;

            connection.Terminal.Domain = domain;
        }

        /// <summary>
        /// Returns false only when the connection is null; null or empty passwords are stored as
        /// given.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.Terminal.Password = password;
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            // A negative port is ignored and the previous one kept. Zero is stored, and
            // GetHostWithPort then leaves it out.
            if (port < 0)
                return;

            connection.Terminal.HostPort = port;
        }

        public override void SetHostUserName(Connection connection, string username)
        {
            if (connection == null)
                return;

            connection.Terminal.Username = username;
        }


        /// <summary>
        /// The host text goes through TrimPort and is stored before the port from ExtractPort. The
        /// -1 passed to ExtractPort is negative, so if it comes back, SetHostPort keeps the
        /// existing port.
        /// </summary>
        public override void SetHostWithPort(Connection connection, string host)
        {
            this.SetHost(connection, BusinessManager.HelperService.TrimPort(host));
            this.SetHostPort(connection, BusinessManager.HelperService.ExtractPort(host, -1));
        }


        /// <summary>
        /// Only a NativeSshShell connection receives the key; null and other types are skipped.
        /// </summary>
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
                return;

            if (connection.ConnectionType != ConnectionType.NativeSshShell)
                return;

            connection.Terminal.SetPrivateKey(dataPrivateKey);
        }

    }
}
