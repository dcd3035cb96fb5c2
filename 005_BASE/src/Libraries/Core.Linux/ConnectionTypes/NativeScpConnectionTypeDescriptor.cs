/*
 * Maps the generic host, credential and private-key operations onto the Scp section of a
 * Connection and sets the type's capability flags. Scp.Anonymous hides the user name and password
 * from the getters, and setting a non-empty user name or password clears that flag.
 * PreparePrivateKey turns an indirect key reference into key fields on Scp, which GetPrivateKey
 * then reads back.
 */
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeScpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        /// <summary>
        /// Embedded with private-key support and no external mode; no other flags are set here.
        /// </summary>
        public NativeScpConnectionTypeDescriptor() :
            base(BusinessResources.ConnectionType_Scp, ConnectionType.NativeScp, SvgNames.SCP)
        {
            this.SupportEmbedded = true;
            this.SupportPrivateKey = true;
            this.SupportExternal = false;
        }

        public override string[] Keywords
        {
            get
            {
                return new string[] { "SCP" };
            }
        }

        /// <summary>
        /// Unlike the other getters, this one has no null check, so a null connection throws
        /// NullReferenceException.
        /// </summary>
        public override string GetHost(Connection connection)
        {
            return connection.Scp.Host;
        }

        /// <summary>
        /// Returns null for a null connection or when Anonymous is set, even if a password is
        /// stored.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null || connection.Scp.Anonymous)
                return null;

            return connection.Scp.Password;
        }

        /// <summary>
        /// Returns -1 for a null connection; otherwise the stored port is returned as is.
        /// </summary>
        public override int GetHostPort(Connection connection)
        {
            if (connection == null)
                return -1;

            return connection.Scp.Port;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.Scp.Anonymous)
                return null;

            return connection.Scp.UserName;
        }

        /// <summary>
        /// PrivateKeyType Connection reads PrivateKeyConnectionID from the shared store and
        /// PrivateConnection from the private store, and a missing entry leaves Scp unchanged.
        /// There is no Secret Server branch here, so any entry that is found has its key fields
        /// copied.
        /// </summary>
        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;

            Connection privateKeyConnection = null;
            if (connection.Scp.PrivateKeyType == PrivateKeyType.Connection)
            {
                privateKeyConnection = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }
            if (connection.Scp.PrivateKeyType == PrivateKeyType.PrivateConnection)
            {
                privateKeyConnection = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
            }

            if (privateKeyConnection != null)
            {
                // The override is applied to a copy, and PrivateKeyType is then replaced by the
                // source's own type, so the indirect reference is consumed.
                privateKeyConnection = privateKeyConnection.Copy();
                ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.Clone, true);
                connection.Scp.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                connection.Scp.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                connection.Scp.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Scp.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Scp.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                // Override credentials are written to the connection-level HostUserName and
                // HostPassword only when they are non-empty.
                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.HostUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.HostPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
            }
            else if (connection.Scp.PrivateKeyType == PrivateKeyType.ActiveMessage)
            {
                var activeMessagePrivateKeyConnection = TemplateService.CreateMyPersonalPrivateKey(false);
                connection.Scp.PrivateKeyType = activeMessagePrivateKeyConnection.Credentials.PrivateKeyType;
                connection.Scp.PrivateKeyData = activeMessagePrivateKeyConnection.Credentials.PrivateKeyData;
                connection.Scp.PrivateKeyFileName = activeMessagePrivateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Scp.PrivateKeyPassPhrase = activeMessagePrivateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Scp.PrivateKeyPromptForPassPhrase = activeMessagePrivateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;

                if (!string.IsNullOrEmpty(activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.HostUserName = activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                if (!string.IsNullOrEmpty(activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.HostPassword = activeMessagePrivateKeyConnection.Credentials.PrivateKeyOverridePassword;
            }
        }

        /// <summary>
        /// Returns null unless the connection is a NativeScp one.
        /// </summary>
        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;

            if (connection.ConnectionType != ConnectionType.NativeScp)
                return null;

            return connection.Scp.ToPrivateKey();
        }

        public override void SetHost(Connection connection, string host)
        {
            if (connection == null)
                return;

            connection.Scp.Host = host;
        }

        /// <summary>
        /// A non-empty password clears Anonymous; a null or empty one is stored but leaves
        /// Anonymous as it was. Returns false only for a null connection.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
                return false;

            connection.Scp.Password = password;
            if (!string.IsNullOrEmpty(password))
                connection.Scp.Anonymous = false;
            return true;
        }

        /// <summary>
        /// Any port is stored, negatives included.
        /// </summary>
        public override void SetHostPort(Connection connection, int port)
        {
            if (connection == null)
                return;

            connection.Scp.Port = port;
        }

        /// <summary>
        /// Same rule as the password: only a non-empty user name turns Anonymous off.
        /// </summary>
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
                return;

            connection.Scp.UserName = userName;
            if (!string.IsNullOrEmpty(userName))
                connection.Scp.Anonymous = false;
        }

        /// <summary>
        /// Ignores null connections and connections of any other type.
        /// </summary>
        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
                return;

            if (connection.ConnectionType != ConnectionType.NativeScp)
                return;

            connection.Scp.SetPrivateKey(dataPrivateKey);
        }
    }
}
