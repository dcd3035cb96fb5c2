/*
 * Extends the generic session-type service with queries keyed by an entry: its descriptor, type
 * name and default port, its host with or without the port, and its credentials. It also tells
 * what a type supports for log closing and for the secure gateway.
 */
using Daldevel.RemoteDesktopManager.Business;
using global::RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The session types (connection type descriptors) and what they tell of an entry's host and credentials.</summary>
    public interface IConnectionTypeService : IBaseConnectionTypeService<ConnectionType, ConnectionTypeDescriptor>
    {
        ConnectionTypeDescriptor Find(Connection connection);

        int GetDefaultPort(Connection connection);

        IConnectionTypeDescriptor[] GetDescriptors(ConnectionType connectionType);

        string GetHost(Connection connection);

        /// <summary>
        /// The domain, password and user name getters share an optional resolving flag that
        /// defaults to true.
        /// </summary>
        string GetHostDomain(Connection connection, bool resolving = true);

        bool GetHostHasPromptForCredentials(Connection connection);

        string GetHostPassword(Connection connection, bool resolving = true);

        string GetHostUserName(Connection connection, bool resolving = true);

        string GetHostWithPort(Connection connection);

        string GetTypeName(Connection connection);

        ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType);

        ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType);

        bool SupportSecureGatewayUsage(ConnectionType connectionType, bool supportFinalConnectionOnSecureGateway);
    }
}
