/*
 * Declares the import and export contract for connections. It writes connections to CSV, HTML,
 * XML, RDM or RDP files, reads them back from RDM files, saves and loads data source definitions,
 * and builds XML fragments. Methods take the target file name, plus a password for the CSV, HTML
 * and XML exports. RDM imports return a Managers.ImportResult, either from a file or from an array
 * of connections already in memory.
 */
using Daldevel.RemoteDesktopManager.Business;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IImportExportService : IService
    {
        /// <summary>
        /// ignoreIfEmpty defaults to false; optional defaults are compiled into each caller, so
        /// changing one means rebuilding the callers.
        /// </summary>
        void AddXmlNode(StringBuilder xml, string name, string value, bool ignoreIfEmpty = false);
        string ExistList(string computer, string ip);
        void ExportConnectionToCsvFile(System.Collections.Generic.IEnumerable<Connection> connections, string fileName, string password);
        void ExportConnectionToHtmlFile(Connection[] connections, string fileName, string password);
        void ExportConnectionToXmlFile(Connection[] connections, string fileName, string password);
        void ExportDataSource(string fileName, Business.DataSources.BaseConnectionDataSource dataSource);
        /// <summary>
        /// masterKey is a SecureString defaulting to null, and removeAllGroups defaults to false;
        /// the other flags must always be passed.
        /// </summary>
        void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool inludeRelated, System.Security.SecureString masterKey = null, bool removeAllGroups = false);
        void ExportToRDPFile(Connection connection, string fileName, RemoteDesktopManager.OpenConnectionMode openConnectionMode);
        string GetXmlNode(string name, string value);
        Business.DataSources.BaseConnectionDataSource[] ImportDataSource(string fileName);
        Managers.ImportResult ImportFromRDMFile(string currentGroup, string fileName, ImportParameter parameters = null);
        /// <summary>
        /// This overload takes connections already loaded, and callBeforeImportFromFile defaults to
        /// true.
        /// </summary>
        Managers.ImportResult ImportFromRDMFile(string currentGroup, Connection[] connections, bool callBeforeImportFromFile = true, ImportParameter parameters = null);
        void ImportOrLinkFiles(System.Collections.Generic.IEnumerable<string> fileNames, bool silent, string currentGroup);
        Connection[] ReadConnectionsFromRDMFile(string fileName);
        string WriteToRDP(Connection connection, RemoteDesktopManager.OpenConnectionMode openConnectionMode);
    }
}
