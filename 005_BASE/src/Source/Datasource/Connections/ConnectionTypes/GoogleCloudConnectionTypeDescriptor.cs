/*
 * A deprecated cloud type that is only shown embedded and logs its close on focus. Its user name
 * and password are held in the GoogleCloud settings and are hidden from the getters while
 * Anonymous is set.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleCloudConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleCloudConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_GoogleCloud, ConnectionType.GoogleCloud, SvgNames.GoogleCloud)
        {
            this.SupportExternal = false;
            this.ConnectionCategory = ConnectionCategory.Cloud;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.Focus;
            this.SupportEmbedded = true;
            this.IsDeprecated = true;
        }

        /// <summary>
        /// Null for a null connection or while Anonymous is set, whatever value is stored.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null || connection.GoogleCloud.Anonymous)
            {
                return null;
            }

            return connection.GoogleCloud.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.GoogleCloud.Anonymous)
            {
                return null;
            }

            return connection.GoogleCloud.UserName;
        }

        /// <summary>
        /// Returns false only for a null connection; the Anonymous flag is left as it is.
        /// </summary>
        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.GoogleCloud.Password = password;
            return true;
        }

        /// <summary>
        /// A non-empty user name clears Anonymous so the getters return stored values; a null or
        /// empty one keeps the flag.
        /// </summary>
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.GoogleCloud.UserName = userName;

            if (!string.IsNullOrEmpty(userName))
            {
                connection.GoogleCloud.Anonymous = false;
            }
        }
    }
}
