/*
 * Describes group entries, which cannot be opened, shown embedded or externally, shown full
 * screen, or pinged. Their domain, user name and password are passed straight to
 * GroupConnectionTypeManager, and the connection string is read from and written to GroupDetails.
 * The static Merge joins two group paths.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;
    using Daldevel.RemoteDesktopManager.Forms;

    public class GroupTypeDescriptor : ConnectionTypeDescriptor
    {

        public GroupTypeDescriptor() : base(BusinessResources.ConnectionType_Group, ConnectionType.Group, SvgNames.Group)
        {
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.Terminal;
        }
        /// <summary>
        /// If either part is null or empty the other is returned unchanged, so Merge("", "Web") is
        /// "Web". Otherwise the first part passes through EnsureTraillingSlash before the second is
        /// appended, putting a separator between the two names.
        /// </summary>
        public static string Merge(string groupName1, string groupName2)
        {
            if (string.IsNullOrEmpty(groupName1))
            {
                return groupName2;
            }

            if (string.IsNullOrEmpty(groupName2))
            {
                return groupName1;
            }

            return groupName1.EnsureTraillingSlash() + groupName2;
        }

        /// <summary>
        /// Null for a null connection or any type other than Group, so GroupDetails is only read
        /// for groups.
        /// </summary>
        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.Group)
            {
                return null;
            }

            return connection.GroupDetails.ToDataConnectionString();
        }

        public override string GetHostDomain(Connection connection)
        {
            return GroupConnectionTypeManager.GetHostDomain(connection);
        }

        /// <summary>
        /// The resolving flag is not passed on to the manager.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostPassword(connection);
        }

        public override string GetHostUserName(Connection connection)
        {
            return GroupConnectionTypeManager.GetHostUserName(connection);
        }

        /// <summary>
        /// Groups have no parameter; an empty string is returned rather than null.
        /// </summary>
        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        /// <summary>
        /// Mirrors GetConnectionString: a null connection or a non-group type is ignored without
        /// error.
        /// </summary>
        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.Group)
            {
                return;
            }

            connection.GroupDetails.SetConnectionString(connectionString);
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            GroupConnectionTypeManager.SetHostDomain(connection, domain);
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            return GroupConnectionTypeManager.SetHostPassword(connection, password);
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            GroupConnectionTypeManager.SetHostUserName(connection, userName);
        }
    }
}
