/*
 * Describes the BoxNet connection type, which opens embedded and never as an external application,
 * and resolves its credentials. Getters return null for anonymous entries. Otherwise they pick
 * either the current user's own account settings or the values stored on the entry. Setters write
 * only to the entry's BoxNet fields.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    public class BoxNetConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public BoxNetConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_BoxNet, ConnectionType.BoxNet, SvgNames.BoxNet)
        {
            this.SupportExternal = false;
            this.ConnectionCategory = ConnectionCategory.CloudExplorer;
            this.SupportLogCloseEmbedded = global::RemoteDesktopManager.AddOn.ConnectionLogCloseMode.Supported;
            this.SupportEmbedded = true;
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            // Anonymous entries have no credentials, so null comes back rather than an empty
            // string.
            if (connection == null || connection.BoxNet.Anonymous)
            {
                return null;
            }

            // With UseMyAccountSettings set, the password comes from the user settings of the data
            // source service instead of from the entry itself.
            return connection.BoxNet.UseMyAccountSettings
                ? Kernel.DataSourceService.UserSettings.BoxNetPassword
                : connection.BoxNet.Password;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null || connection.BoxNet.Anonymous)
            {
                return null;
            }

            return connection.BoxNet.UseMyAccountSettings
                ? Kernel.DataSourceService.UserSettings.BoxNetUsername
                : connection.BoxNet.UserName;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }

            connection.BoxNet.Password = password;
            return true;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.BoxNet.UserName = userName;
            // A non-empty user name turns anonymous mode off, so the getters above return the
            // stored credentials. A null or empty name leaves the flag as it was.
            if (!string.IsNullOrEmpty(userName))
            {
                connection.BoxNet.Anonymous = false;
            }
        }
    }
}
