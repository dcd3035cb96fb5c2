/*
 * A type that is never launched externally and maps only the generic user name, onto its
 * GoogleDrive settings, hiding it while Anonymous is set.
 */
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class GoogleDriveConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public GoogleDriveConnectionTypeDescriptor() : base(BusinessResources.ConnectionType_GoogleDrive, ConnectionType.GoogleDrive, SvgNames.GoogleDrive)
        {
            this.SupportExternal = false;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.GoogleDrive.Anonymous)
            {
                return null;
            }

            return connection.GoogleDrive.UserName;
        }

        /// <summary>
        /// A non-empty user name clears Anonymous so GetHostUserName returns it; a null or empty
        /// value keeps the flag and is still stored.
        /// </summary>
        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.GoogleDrive.UserName = userName;

            if (!string.IsNullOrEmpty(userName))
            {
                connection.GoogleDrive.Anonymous = false;
            }
        }
    }
}
