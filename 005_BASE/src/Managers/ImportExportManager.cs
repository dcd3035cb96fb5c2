using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>Entries and data sources to and from files (see the import/export service); the client adds the drop of files.</summary>
    public static partial class ImportExportManager
    {
        public static void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool logExport, bool includeRelated = false, SecureString masterKey = null, bool removeAllGroups = false)
        {
            Kernel.ImportExportService.Instance.ExportToRDMFile(fileName, connections, includeCredentials, logExport, includeRelated, masterKey, removeAllGroups);
        }

        public static BaseConnectionDataSource[] ImportDataSource(string fileName)
        {
            return Kernel.ImportExportService.ImportDataSource(fileName);
        }
    }
}
