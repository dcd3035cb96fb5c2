/*
 * Routes import, export and RDP text generation to the registered IImportExportService.
 * ExportDataSource takes a file name and one data source, while ImportDataSource takes a file name
 * and returns an array, so one file can give back several data sources.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System.Text;

    // Static access to the registered IImportExportService (see ServiceContainer).
    public static class ImportExportService
    {
        public static IImportExportService Instance => ServiceContainer.Resolve<IImportExportService>();

        public static string ExistList(string computer, string ip) => Instance.ExistList(computer, ip);

        public static void ExportDataSource(string fileName, Business.DataSources.BaseConnectionDataSource dataSource) => Instance.ExportDataSource(fileName, dataSource);

        public static string GetXmlNode(string name, string value) => Instance.GetXmlNode(name, value);

        public static Business.DataSources.BaseConnectionDataSource[] ImportDataSource(string fileName) => Instance.ImportDataSource(fileName);

        /// <summary>
        /// The OpenConnectionMode is forwarded unchanged, so its effect on the returned text is set
        /// by the implementation.
        /// </summary>
        public static string WriteToRDP(Connection connection, RemoteDesktopManager.OpenConnectionMode openConnectionMode) => Instance.WriteToRDP(connection, openConnectionMode);
    }
}
