/*
 * Maps the generic host, port, credential and private-key operations onto the connection.Ftp
 * settings for native FTP. While Ftp.Anonymous is set, the user name and password getters return
 * null, and storing a non-empty user name or password clears that flag. Private keys are handled
 * in two steps: PreparePrivateKey copies key material from a referenced entry or a personal key
 * into connection.Ftp, and GetPrivateKey then builds a DataPrivateKey from whatever Ftp holds.
 * SetPrivateKey writes a key back. Both key accessors act only on connections of type FtpNative.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeFtpConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public NativeFtpConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_FtpNative, Daldevel.RemoteDesktopManager.ConnectionType.FtpNative, Daldevel.RemoteDesktopManager.Managers.SvgNames.Ftp)
        {
            // Enables embedded and built-in use, pinging, connection overrides and private keys,
            // and turns external launch off.
            base.SupportEmbedded = true;
            base.SupportExternal = false;
            base.SupportPing = true;
            base.SupportConnectionOverrides = true;
            base.SupportBuiltIn = true;
            base.SupportPrivateKey = true;
        }

        public override string[] Keywords => new[] { "Native FTP" };

        public override string GetHost(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            return connection.Ftp.Host;
        }
        public override string GetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, bool resolving = true)
        {
            // Returns null both for a missing connection and for an anonymous login, so the result
            // alone cannot tell those two cases apart.
            if (connection == null || connection.Ftp.Anonymous)
                return null;
            return connection.Ftp.Password;
        }
        public override int GetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            // A missing connection yields -1 instead of throwing.
            if (connection == null)
                return -1;
            return connection.Ftp.Port;
        }
        public override string GetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection)
        {
            if (connection == null || connection.Ftp.Anonymous)
                return null;
            return connection.Ftp.UserName;
        }

        public override string GetParameter(Connection connection)
        {
            // A set SessionName takes priority. With an empty SessionName and Host "srv1", the
            // parameter is "srv1".
            if (!string.IsNullOrEmpty(connection.Ftp.SessionName))
                return connection.Ftp.SessionName;
            return connection.Ftp.Host;
        }

        public override DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
                return null;
            // A connection of any other type gets null, even if its Ftp settings hold key data.
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.FtpNative)
                return null;
            return connection.Ftp.ToPrivateKey();

        }

        public override void PreparePrivateKey(Connection connection)
        {
            if (connection == null)
                return;
            Connection privateKeyConnection = null;
            // Only the Global and Local key types look up a referenced entry by
            // PrivateKeyConnectionID: Global through ConnectionService and Local through
            // PrivateConnectionService. Every other type leaves privateKeyConnection null.
            switch (connection.Ftp.PrivateKeyType)
            {
                case PrivateKeyType.Global:
                    privateKeyConnection = Daldevel.RemoteDesktopManager.Kernel.ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
                    break;
                case PrivateKeyType.Local:
                    privateKeyConnection = Daldevel.RemoteDesktopManager.Kernel.PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
                    break;
            }

            if (privateKeyConnection != null)
            {
                // ApplyOverride runs on the result of Copy() and not on the instance that
                // FindConnection returned.
                privateKeyConnection = privateKeyConnection.Copy();
                Daldevel.RemoteDesktopManager.Kernel.ConnectionOverrideService.ApplyOverride(privateKeyConnection, OverrideMode.Global);
                // PrivateKeyType is replaced by the referenced entry's own key type, so afterwards
                // the connection records whatever kind of key that entry holds instead of the
                // reference type.
                connection.Ftp.PrivateKeyType = privateKeyConnection.Credentials.PrivateKeyType;
                connection.Ftp.PrivateKeyData = privateKeyConnection.Credentials.PrivateKeyData;
                connection.Ftp.PrivateKeyFileName = privateKeyConnection.Credentials.PrivateKeyFileName;
                connection.Ftp.PrivateKeyPassPhrase = privateKeyConnection.Credentials.PrivateKeyPassPhrase;
                connection.Ftp.PrivateKeyPromptForPassPhrase = privateKeyConnection.Credentials.PrivateKeyPromptForPassPhrase;
                // An empty override user name or password keeps the existing FtpSshUserName or
                // FtpSshPassword instead of blanking it.
                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverrideUsername))
                    connection.Ftp.FtpSshUserName = privateKeyConnection.Credentials.PrivateKeyOverrideUsername;
                if (!string.IsNullOrEmpty(privateKeyConnection.Credentials.PrivateKeyOverridePassword))
                    connection.Ftp.FtpSshPassword = privateKeyConnection.Credentials.PrivateKeyOverridePassword;
                return;
            }
            // This is reached only when no entry was found. A Global or Local reference that
            // cannot be resolved returns here with the key fields unchanged, and only the Personal
            // type goes on to build a key.
            if (connection.Ftp.PrivateKeyType != PrivateKeyType.Personal)
                return;
            // The personal key is copied field by field exactly like a referenced entry, and empty
            // override values are skipped in the same way.
            Connection personalPrivateKey = Daldevel.RemoteDesktopManager.Kernel.TemplateService.CreateMyPersonalPrivateKey();
            connection.Ftp.PrivateKeyType = personalPrivateKey.Credentials.PrivateKeyType;
            connection.Ftp.PrivateKeyData = personalPrivateKey.Credentials.PrivateKeyData;
            connection.Ftp.PrivateKeyFileName = personalPrivateKey.Credentials.PrivateKeyFileName;
            connection.Ftp.PrivateKeyPassPhrase = personalPrivateKey.Credentials.PrivateKeyPassPhrase;
            connection.Ftp.PrivateKeyPromptForPassPhrase = personalPrivateKey.Credentials.PrivateKeyPromptForPassPhrase;

            if (!string.IsNullOrEmpty(personalPrivateKey.Credentials.PrivateKeyOverrideUsername))
                connection.Ftp.FtpSshUserName = personalPrivateKey.Credentials.PrivateKeyOverrideUsername;
            if (!string.IsNullOrEmpty(personalPrivateKey.Credentials.PrivateKeyOverridePassword))
                connection.Ftp.FtpSshPassword = personalPrivateKey.Credentials.PrivateKeyOverridePassword;
        }



        public override void SetHost(Daldevel.RemoteDesktopManager.Business.Connection connection, string host)
        {
            if (connection == null)
                return;
            connection.Ftp.Host = host;
        }
        public override bool SetHostPassword(Daldevel.RemoteDesktopManager.Business.Connection connection, string password)
        {
            if (connection == null)
                return false;
            connection.Ftp.Password = password;
            // An empty password leaves Anonymous as it was; only a non-empty one switches the
            // connection to a named login. The method returns false only when the connection is
            // null.
            if (!string.IsNullOrEmpty(password))
                connection.Ftp.Anonymous = false;
            return true;
        }
        public override void SetHostPort(Daldevel.RemoteDesktopManager.Business.Connection connection, int port)
        {
            if (connection == null)
                return;
            connection.Ftp.Port = port;
        }
        public override void SetHostUserName(Daldevel.RemoteDesktopManager.Business.Connection connection, string userName)
        {
            if (connection == null)
                return;
            connection.Ftp.UserName = userName;
            // As with the password, an empty or null user name does not change Anonymous.
            if (!string.IsNullOrEmpty(userName))
                connection.Ftp.Anonymous = false;
        }

        public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
            if (connection == null)
                return;
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.FtpNative)
                return;
            connection.Ftp.SetPrivateKey(dataPrivateKey);
        }

    }
}
