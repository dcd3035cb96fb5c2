/*
 * Maps the generic host, credential and private-key operations onto the Ftp section of a
 * Connection and declares the type's capabilities, including ping, connection overrides and
 * built-in use. Ftp.Anonymous hides the user name and password from the getters, and a non-empty
 * user name or password clears it. GetParameter prefers a session name over the host.
 * PreparePrivateKey resolves an indirect key into Ftp's key fields, which GetPrivateKey later
 * reads.
 */
using System;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeSftpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Capabilities are embedded only with no external mode, plus ping, connection overrides,
        /// built-in use and private keys.
        /// </summary>
        public NativeSftpConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_Sftp, ConnectionType.NativeSftp, SvgNames.SFtp)
        {
            this.SupportEmbedded = true;
            this.SupportExternal = false;
            this.SupportPing = true;
            this.SupportConnectionOverrides = true;
            this.SupportBuiltIn = true;
            this.SupportPrivateKey = true;
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "Native SFTP" };
            }
        }

        /// <summary>
        /// No null check here, so a null connection throws NullReferenceException, whereas the
        /// other getters return null or -1.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Ftp.Host;
        }

        /// <summary>
        /// Returns null for a null or anonymous connection, whatever password is stored.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null || connection.Ftp.Anonymous)
                return null;

            return connection.Ftp.Password;
        }

        /// <summary>
        /// Returns -1 for a null connection.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
                return -1;

            return connection.Ftp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.Ftp.Anonymous)
                return null;

            return connection.Ftp.UserName;
        }

        /// <summary>
        /// The session name wins when non-empty: SessionName "prod" with Host "srv" returns "prod",
        /// and an empty SessionName returns "srv". The connection itself is not null-checked.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            if (!String.IsNullOrEmpty(connection.Ftp.SessionName))
            {
                return connection.Ftp.SessionName;
            }
            else
            {
                return connection.Ftp.Host;
            }
        }

        /// <summary>
        /// Returns null for a null connection or any type other than NativeSftp.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != ConnectionType.NativeSftp)
                return null;

            return connection.Ftp.ToPrivateKey();
        }

        /// <summary>
        /// PrivateKeyType Connection looks up PrivateKeyConnectionID in the shared store and
        /// PrivateConnection looks it up in the private store; a missing entry changes nothing.
        /// There is no Secret Server branch, so a found entry always has its key fields copied into
        /// Ftp.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            Connection privateKeyConnection = null;
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.Connection)
            {
                privateKeyConnection = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }
            if (connection.Ftp.PrivateKeyType == PrivateKeyType.PrivateConnection)
            {
                privateKeyConnection = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (privateKeyConnection != null)
            {
                // The override is applied to the copy, not to the looked-up object. The copied
                // PrivateKeyType replaces the indirect one, so a later call acts on the source's
                // type instead of repeating this lookup.
                privateKeyConnection = privateKeyConnection.Copy();
                ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.Clone, true);
                connection.Ftp.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                // Only non-empty override values replace the connection-level HostUserName and
                // HostPassword.
                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
            }
            else if (connection.Ftp.PrivateKeyType == PrivateKeyType.ActiveMessage)
            {
                var activeMessagePrivateKeyConnection = TemplateService.CreateMyPersonalPrivateKey(false);
                connection.Ftp.PrivateKeyType = activeMessagePrivateKeyConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = activeMessagePrivateKeyConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = activeMessagePrivateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = activeMessagePrivateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = activeMessagePrivateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.HostUserName = activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                if (!string.IsNullOrEmpty(activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.HostPassword = activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverridePassword;
            }
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            connection.Ftp.Host = host;
        }

        /// <summary>
        /// Stores any value, and a non-empty password also clears Anonymous so the getters expose
        /// the credentials. Returns false only for a null connection.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.Ftp.Password = password;
            if (!string.IsNullOrEmpty(password))
                connection.Ftp.Anonymous = false;
            return true;
        }

        /// <summary>
        /// No range check, so negative ports are stored too.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            connection.Ftp.Port = port;
        }

        /// <summary>
        /// A non-empty user name clears Anonymous; a null or empty one leaves the flag as it was.
        /// </summary>
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
                return;

            connection.Ftp.UserName = userName;
            if (!string.IsNullOrEmpty(userName))
                connection.Ftp.Anonymous = false;
        }

        /// <summary>
        /// Ignores a null connection or one of another type.
        /// </summary>
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
                return;

            if (connection.ConnectionType != ConnectionType.NativeSftp)
                return;

            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }
    }
}
