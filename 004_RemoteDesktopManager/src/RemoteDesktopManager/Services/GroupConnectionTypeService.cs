/*
 * Adapts the static GroupConnectionTypeManager to the generic BaseConnectionTypeService for group
 * connection types. Each override forwards a connection, or a type and subtype pair, to the
 * manager. The descriptors come from the manager as IConnectionTypeDescriptor[].
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;

    public class GroupConnectionTypeService : BaseConnectionTypeService<GroupConnectionType, GroupConnectionTypeDescriptor>
    {
        public override IConnectionTypeDescriptor[] Descriptors => GroupConnectionTypeManager.Descriptors;

        public override string ServiceName => "GroupConnectionTypeService";

        /// <summary>
        /// The descriptor for a type and subtype pair is looked up by the manager, not in the
        /// Descriptors array.
        /// </summary>
        public override GroupConnectionTypeDescriptor Find(GroupConnectionType connectionType, string connectionSubType)
        {
            return GroupConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        public override string GetHost(Connection connection)
        {
            return GroupConnectionTypeManager.GetHost(connection);
        }

        public override string GetHostDomain(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostDomain(connection);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostPassword(connection);
        }

        public override string GetHostUserName(Connection connection, bool resolving = true)
        {
            return GroupConnectionTypeManager.GetHostUserName(connection);
        }

        /// <summary>
        /// Both the host and the host-with-port results come from the manager as returned.
        /// </summary>
        public override string GetHostWithPort(Connection connection)
        {
            return GroupConnectionTypeManager.GetHostWithPort(connection);
        }
    }
}
