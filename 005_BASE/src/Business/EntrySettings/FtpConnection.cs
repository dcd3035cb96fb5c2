/*
 * Holds the FTP-family settings of an entry and maps its SFTP override credentials onto the
 * private key object handled by the base class. ToPrivateKey and SetPrivateKey are the two
 * directions of that mapping. The first copies FtpSshUserName and FtpSshPassword onto the key the
 * base builds. The second lets the base apply the key first, then copies the overrides back only
 * when they are non-empty.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// FTP / FTPS / SFTP / TFTP settings of an entry: <see cref="Connection.Ftp"/>.
    /// </summary>
    public class FtpConnection : BasePrivateKeySettings
    {
        public FtpApplication Application { get; set; } = FtpApplication.FileZilla;

        public string SessionName { get; set; }

        public string Host { get; set; }

        /// <summary>Port; 0 means the default port of the protocol.</summary>
        public int Port { get; set; }

        public bool Anonymous { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>User name overriding the one of the private key (SFTP).</summary>
        public string FtpSshUserName { get; set; }

        /// <summary>Password overriding the one of the private key (SFTP).</summary>
        public string FtpSshPassword { get; set; }

        // Proxy
        public bool UseProxy { get; set; }

        public FtpProxyType ProxyType { get; set; } = FtpProxyType.None;

        public string ProxyUrl { get; set; }

        public int ProxyPort { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        public bool ProxyAlwaysAskForPassword { get; set; }

        public override DataPrivateKey ToPrivateKey()
        {
            // The overrides are copied unconditionally, so a null FtpSshUserName gives the key a
            // null PrivateKeyOverrideUsername.
            DataPrivateKey dataPrivateKey = base.ToPrivateKey();
            dataPrivateKey.PrivateKeyOverrideUsername = FtpSshUserName;
            dataPrivateKey.PrivateKeyOverridePassword = FtpSshPassword;
            return dataPrivateKey;
        }

        public override void SetPrivateKey(DataPrivateKey dataPrivateKey)
        {
            // The base runs before the null check, so a null key still reaches it even though the
            // overrides here are left untouched.
            base.SetPrivateKey(dataPrivateKey);

            if (dataPrivateKey == null)
            {
                return;
            }

            // A null or empty override on the key keeps the current value, so applying a key
            // without overrides does not clear FtpSshUserName or FtpSshPassword in this method.
            if (!string.IsNullOrEmpty(dataPrivateKey.PrivateKeyOverrideUsername))
            {
                FtpSshUserName = dataPrivateKey.PrivateKeyOverrideUsername;
            }

            if (!string.IsNullOrEmpty(dataPrivateKey.PrivateKeyOverridePassword))
            {
                FtpSshPassword = dataPrivateKey.PrivateKeyOverridePassword;
            }
        }
    }
}
