/*
 * Chooses and builds the settings window for a connection from its connection type. Each branch
 * looks up a type descriptor from the service for that kind of connection, keyed by its type and
 * subtype. It passes that descriptor, with the new, general-tab and type-change flags, to the
 * matching window class. The parameter-object overload just unpacks those four values.
 */
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Kernel;
using DocumentTypeService = Daldevel.RemoteDesktopManager.Kernel.DocumentTypeService;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionEditorManager
    {
        public static BaseConnectionSettingsWindow GetEditor(ConnectionEditorParameters parameters)
        {
            return GetEditor(parameters.Connection, parameters.IsNew, parameters.ShowGeneralTab, parameters.CanChangeType);
        }

        /// <summary>
        /// Gets the editors based on a connection type
        /// </summary>
        /// <param name="connection">connection</param>
        /// <param name="isNew">flag to specify if the connection is new</param>
        public static BaseConnectionSettingsWindow GetEditor(Connection connection, bool isNew, bool showGeneralTab = true, bool canChangeType = false)
        {
            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    // Credential descriptors are keyed by the credential's own type and subtype,
                    // not the connection's.
                    return new ConnectionCredentialsSettingsWindow(connection, CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType), isNew, showGeneralTab, canChangeType);
                case ConnectionType.DataEntry:
                    return new ConnectionDataEntrySettingsWindow(connection, DataEntryConnectionTypeManager.Find(connection.DataEntry.CommonConnectionType(), connection.DataEntry.CommonConnectionSubType()), isNew, showGeneralTab, canChangeType);
                case ConnectionType.Group:
                    // Groups combine the group details' type with the connection-level subtype.
                    return new ConnectionGroupSettingsWindow(connection, GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.ConnectionSubType), isNew, showGeneralTab, canChangeType);
                case ConnectionType.Document:
                    // Find is reached through the IBaseConnectionTypeService interface of the
                    // document type service.
                    return new ConnectionDocumentSettingsWindow(connection, ((IBaseConnectionTypeService<DocumentConnectionType, DocumentTypeDescriptor>)DocumentTypeService.Instance).Find(connection.Document.DocumentType, connection.Document.ConnectionSubType), isNew, showGeneralTab, canChangeType);
                case ConnectionType.Root:
                    // The root descriptor is resolved from the whole connection rather than from a
                    // type pair.
                    return new ConnectionRootSettingsWindow(connection, ConnectionTypeManager.GetDescriptor(connection), isNew, showGeneralTab, canChangeType);
                default:
                    // Every type not listed above shares the generic window.
                    return new ConnectionSettingsWindow(connection, ConnectionTypeManager.Find(connection.ConnectionType, connection.ConnectionSubType), isNew, showGeneralTab, canChangeType);
            }
        }
    }
}
