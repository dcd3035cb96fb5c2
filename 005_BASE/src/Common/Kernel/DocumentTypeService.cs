/*
 * Exports and prepares document connections and gets their file filters through the registered
 * IDocumentTypeService, resolved on each call.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.DataStructures.Transmission.Download;
    using Daldevel.RemoteDesktopManager.Services;
    using Managers;

    // Static access to the registered IDocumentTypeService (see ServiceContainer).
    public static class DocumentTypeService
    {
        public static IDocumentTypeService Instance => ServiceContainer.Resolve<IDocumentTypeService>();

        public static string ExportDocumentToString(Connection connection) => Instance.ExportDocumentToString(connection);

        /// <summary>
        /// GetFilter has two overloads: one takes an explicit document type and sub-type, the other
        /// a connection. Both forward unchanged.
        /// </summary>
        public static string[] GetFilter(DocumentConnectionType documentConnectionType, string connectionSubType) => Instance.GetFilter(documentConnectionType, connectionSubType);

        public static string[] GetFilter(Connection connection) => Instance.GetFilter(connection);

        public static string PrepareDocument(Connection connection) => Instance.PrepareDocument(connection);
    }
}
