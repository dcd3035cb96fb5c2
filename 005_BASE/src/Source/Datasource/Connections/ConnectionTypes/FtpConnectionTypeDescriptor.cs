/*
 * Describes the FTP connection type: it maps the generic host, port, user name, password and
 * private-key accessors onto the connection's Ftp settings, and decides which sub-modes may open
 * embedded and which open externally. Sub-mode 0 launches an external client. Sub-modes 1 and 2
 * are the built-in FTP and SFTP views, in the same order as the labels from GetSubModes.
 * PreparePrivateKey resolves an indirect key reference into concrete key fields on the connection.
 * The Anonymous flag hides the user name and password from the getters, and a setter clears that
 * flag when it receives a non-empty value.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Forms;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using Daldevel.Protocols;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class FtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public const string EXPLORER_APPLICATION_FILE_NAME = "Explorer.exe";
        public const string EXPLORER_APPLICATION_NAME = DaldevelApplication.EXPLORER_APPLICATION_NAME;
        public const string FILEZILLA_APPLICATION_FILE_NAME = "filezilla.exe";
        public const string FILEZILLA_APPLICATION_NAME = "Filezilla";
        public const string FILEZILLA_PROCESS_NAME = "filezilla";

        /// <summary>
        /// These values are positions in the label array from GetSubModes: 0 is "Application", 1 is
        /// "Built-in FTP" and 2 is "Built-in SFTP".
        /// </summary>
        public const int SubModeApplicationIndex = 0;
        public const int SubModeNativeFTPIndex = 1;
        public const int SubModeNativeSCPIndex = 3;
        public const int SubModeNativeSFTPIndex = 2;

        public const string WINSCP_APPLICATION_FILE_NAME = "WinSCP.exe";
        public const string WINSCP_APPLICATION_NAME = "WinSCP";
        public const string WINSCP_PROCESS_NAME = "WinSCP";

        /// <summary>
        /// Turns on embedded display, ping, overrides, built-in use and private keys; the
        /// application list holds three display names, the first two being the same constants the
        /// sub-template and process lookup use.
        /// </summary>
        public FtpConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_Ftp, ConnectionType.FTP, SvgNames.Ftp)
        {
            this.SupportEmbedded = true;
            this.SupportPing = true;
            this.SupportConnectionOverrides = true;
            this.SupportBuiltIn = true;
            this.SupportedApplications = new string[] { FILEZILLA_APPLICATION_NAME, WINSCP_APPLICATION_NAME, "Windows Explorer" };
            this.RegisterInstallationPaths();
            this.SupportPrivateKey = true;
        }
        /// <summary>
        /// Extra words tied to this type besides its display name, covering client names and
        /// protocol variants.
        /// </summary>
        public override string[] Keywords
        {
            get
            {
                return new string[] { "FILEZILLA", "WINSCP", "SMARTFTP", "FTPS", "SFTP", "SCP" };
            }
        }

        /// <summary>
        /// Each read builds a new array holding one non-deprecated sub-template; applying it
        /// switches a connection to sub-mode 0 with the matching client selected.
        /// </summary>
        public override ConnectionSubTemplateDescriptor[] SubTemplateDescriptors
        {
            get
            {
                ConnectionSubTemplateDescriptor filezilla = new ConnectionFtpSubTemplateDescriptor("FileZilla", FILEZILLA_APPLICATION_NAME, FtpApplication.FileZilla, false);
                return new ConnectionSubTemplateDescriptor[] { filezilla };
            }
        }

        public override string GetHost(Connection connection)
        {
            return connection.Ftp.Host;
        }

        /// <summary>
        /// Returns null for a null connection or while Anonymous is set, even if a password is
        /// stored; the resolving flag is not consulted.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.Password;
        }

        /// <summary>
        /// -1 stands for "no connection"; otherwise the stored port is returned unchanged, 0
        /// included.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
            {
                return -1;
            }

            return connection.Ftp.Port;
        }

        /// <summary>
        /// Same gate as GetHostPassword: null connection or Anonymous gives null.
        /// </summary>
        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.Ftp.Anonymous)
            {
                return null;
            }

            return connection.Ftp.UserName;
        }

        /// <summary>
        /// Finds running sessions by either of the two external clients' process names.
        /// </summary>
        public override OpenedConnection[] GetOpenedConnections()
        {
            return this.GetOpenedConnectionsFromProcess(FtpConnectionTypeDescriptor.FILEZILLA_PROCESS_NAME, FtpConnectionTypeDescriptor.WINSCP_PROCESS_NAME);
        }

        /// <summary>
        /// Prefers the saved session name over the host, e.g. SessionName "prod" with Host
        /// "files01" gives "prod"; a null or empty session name falls back to "files01".
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            if (!string.IsNullOrEmpty(connection.Ftp.SessionName))
            {
                return connection.Ftp.SessionName;
            }

            return connection.Ftp.Host;
        }

        /// <summary>
        /// Null for a null connection or for any type other than FTP, so the Ftp settings are only
        /// read for FTP entries.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.FTP)
            {
                return null;
            }

            return connection.Ftp.ToPrivateKey();
        }

        public override string[] GetSubModes()
        {
            return new string[] { "Application", "Built-in FTP", "Built-in SFTP" };
        }

        /// <summary>
        /// Turns an indirect private-key reference into concrete key fields. A key held in a shared
        /// or private entry is looked up by PrivateKeyConnectionID. When found, credential
        /// overrides are applied to a copy of that entry, and its key type, data, file name,
        /// passphrase and prompt flag are then written onto this connection. A Personal key type
        /// takes the same fields from TemplateService.CreateMyPersonalPrivateKey instead. Any other
        /// key type leaves the connection untouched.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection tempConnection = null;

            // The two key types exclude each other, so at most one of the two lookups runs.
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.InRemoteDesktopManager)
            {
                tempConnection = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (connection.Ftp.PrivateKeyType == PrivateKeyType.InRemoteDesktopManagerPrivate)
            {
                tempConnection = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            // A failed lookup leaves tempConnection null; the Personal check below then cannot
            // match these two types, so the connection stays as it was.
            if (tempConnection != null)
            {
                // Overrides are applied to the object that Copy returns rather than to the
                // looked-up entry itself.
                tempConnection = tempConnection.Copy();
                ConnectionOverrideService.ApplyOverride(tempConnection, OverrideMode.Credential, true);

                connection.Ftp.PrivateKeyType = tempConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = tempConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = tempConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = tempConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = tempConnection.Credentials.PrivateKeyPromptForPassPhrase;

                // Outside built-in FTP, non-empty override credentials replace the connection's
                // main host user name and password; in built-in FTP they go to the separate FtpSsh
                // fields. Empty overrides keep existing values.
                if (connection.SubMode != FtpConnectionTypeDescriptor.SubModeNativeFTPIndex)
                {
                    if (!string.IsNullOrEmpty(tempConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.HostUserName = tempConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(tempConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.HostPassword = tempConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(tempConnection.Credentials.PrivateKeyOverrideUsername))
                    {
                        connection.Ftp.FtpSshUserName = tempConnection.Credentials.PrivateKeyOverrideUsername;
                    }

                    if (!string.IsNullOrEmpty(tempConnection.Credentials.PrivateKeyOverridePassword))
                    {
                        connection.Ftp.FtpSshPassword = tempConnection.Credentials.PrivateKeyOverridePassword;
                    }
                }

                // Returning here matters because the copied PrivateKeyType may itself be Personal,
                // which would otherwise send the connection through the Personal branch a second
                // time.
                return;
            }

            if (connection.Ftp.PrivateKeyType == PrivateKeyType.Personal)
            {
                // Non-empty overrides from the personal key always go to the main host
                // credentials, whatever the sub-mode.
                var privateKey = TemplateService.CreateMyPersonalPrivateKey(false);

                connection.Ftp.PrivateKeyType = privateKey.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = privateKey.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = privateKey.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = privateKey.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = privateKey.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(privateKey.Credentials.PrivateKeyOverrideUsername))
                {
                    connection.HostUserName = privateKey.Credentials.PrivateKeyOverrideUsername;
                }

                if (!string.IsNullOrEmpty(privateKey.Credentials.PrivateKeyOverridePassword))
                {
                    connection.HostPassword = privateKey.Credentials.PrivateKeyOverridePassword;
                }
            }
        }


        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }

            connection.Ftp.Host = host;
        }

        /// <summary>
        /// A non-empty password clears Anonymous so that GetHostPassword returns it; a null or
        /// empty one keeps the flag. Returns false only for a null connection.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.Ftp.Password = password;

            if (!string.IsNullOrEmpty(password))
            {
                connection.Ftp.Anonymous = false;
            }
            return true;
        }

        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
            {
                return;
            }

            connection.Ftp.Port = port;
        }

        /// <summary>
        /// As with the password, a non-empty user name clears Anonymous, while a null or empty one
        /// leaves it set.
        /// </summary>
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.Ftp.UserName = userName;

            if (!string.IsNullOrEmpty(userName))
            {
                connection.Ftp.Anonymous = false;
            }
        }

        /// <summary>
        /// Mirrors GetPrivateKey: null connections and non-FTP types are ignored.
        /// </summary>
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.FTP)
            {
                return;
            }

            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }

        /// <summary>
        /// True only for 1 (built-in FTP) and 2 (built-in SFTP); 0 and 3 give false.
        /// </summary>
        public override bool SupportEmbeddedInSubMode(int subMode)
        {
            return ((subMode == FtpConnectionTypeDescriptor.SubModeNativeFTPIndex) || (subMode == FtpConnectionTypeDescriptor.SubModeNativeSFTPIndex));
        }

        /// <summary>
        /// Only sub-mode 0 opens externally, so this set and the embedded set never overlap.
        /// </summary>
        public override bool SupportExternalInSubMode(int subMode)
        {
            return subMode == FtpConnectionTypeDescriptor.SubModeApplicationIndex;
        }

        private void RegisterInstallationPaths()
        {
        }

        /// <summary>
        /// A sub-template that remembers which external client it stands for.
        /// </summary>
        private class ConnectionFtpSubTemplateDescriptor : ConnectionSubTemplateDescriptor
        {
            public ConnectionFtpSubTemplateDescriptor(string subTemplateId, string name, FtpApplication application, bool isDeprecated) : base(subTemplateId, name, isDeprecated)
            {
                this.Application = application;
            }

            private FtpApplication Application { get; set; }

            /// <summary>
            /// Runs the base Apply first, then forces sub-mode 0 and sets the client, so these two
            /// values win over anything the base set.
            /// </summary>
            public override void Apply(Connection connection)
            {
                base.Apply(connection);
                connection.SubMode = 0;
                connection.Ftp.Application = this.Application;
            }
        }
    }
}
