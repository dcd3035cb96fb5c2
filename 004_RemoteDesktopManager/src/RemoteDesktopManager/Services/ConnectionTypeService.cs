/*
 * Adapts the static ConnectionTypeManager to the service interface for session types. Every
 * member, whether an override of the generic base or an extra lookup, forwards its arguments
 * unchanged and returns the manager's result. The class therefore holds no state, and any change
 * in behaviour belongs in the manager. The base class builds its typed descriptor list from
 * Descriptors here, keeping only the ConnectionTypeDescriptor instances.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Managers;
    using global::RemoteDesktopManager.AddOn;

    /// <summary>The service over the session type descriptors (see <see cref="ConnectionTypeManager"/>).</summary>
    public partial class ConnectionTypeService : BaseConnectionTypeService<ConnectionType, ConnectionTypeDescriptor>
    {
        /// <summary>
        /// Returned as the manager gives it. The base's typed Descriptors filters this array with
        /// OfType, so entries of another descriptor class drop out of that view.
        /// </summary>
        public override IConnectionTypeDescriptor[] Descriptors => ConnectionTypeManager.Descriptors;

        public override string ServiceName => "ConnectionTypeService";

        public override ConnectionTypeDescriptor Find(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionTypeManager.Find(connectionType, connectionSubType);
        }

        /// <summary>
        /// Overload keyed by the entry itself rather than by type and subtype. It is not part of
        /// the base contract, so callers need the concrete ConnectionTypeService to reach it.
        /// </summary>
        public ConnectionTypeDescriptor Find(Connection connection)
        {
            return ConnectionTypeManager.Find(connection);
        }

        public int GetDefaultPort(Connection connection)
        {
            return ConnectionTypeManager.GetDefaultPort(connection);
        }

        public IConnectionTypeDescriptor[] GetDescriptors(ConnectionType connectionType)
        {
            return ConnectionTypeManager.GetDescriptors(connectionType);
        }

        public override string GetHost(Connection connection)
        {
            return ConnectionTypeManager.GetHost(connection);
        }

        /// <summary>
        /// The resolving flag, true by default, is passed through as is; the same holds for the
        /// password and user name lookups below.
        /// </summary>
        public override string GetHostDomain(Connection connection, bool resolving = true)
        {
            return ConnectionTypeManager.GetHostDomain(connection, resolving);
        }

        public bool GetHostHasPromptForCredentials(Connection connection)
        {
            return ConnectionTypeManager.GetHostHasPromptForCredentials(connection);
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return ConnectionTypeManager.GetHostPassword(connection, resolving);
        }

        public override string GetHostUserName(Connection connection, bool resolving = true)
        {
            return ConnectionTypeManager.GetHostUserName(connection, resolving);
        }

        public override string GetHostWithPort(Connection connection)
        {
            return ConnectionTypeManager.GetHostWithPort(connection);
        }

        public string GetTypeName(Connection connection)
        {
            return ConnectionTypeManager.GetTypeName(connection);
        }

        public ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionTypeManager.SupportLogCloseEmbedded(connectionType, connectionSubType);
        }

        public ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType)
        {
            return ConnectionTypeManager.SupportLogCloseExternal(connectionType, connectionSubType);
        }

        /// <summary>
        /// The second argument is only forwarded; the manager decides how it changes the answer.
        /// </summary>
        public bool SupportSecureGatewayUsage(ConnectionType connectionType, bool supportFinalConnectionOnSecureGateway)
        {
            return ConnectionTypeManager.SupportSecureGatewayUsage(connectionType, supportFinalConnectionOnSecureGateway);
        }
    }
}
