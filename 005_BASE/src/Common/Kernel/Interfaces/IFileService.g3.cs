namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;

    public partial interface IFileService
    {
        /// <summary>The folder that keeps a data source's own files (offline cache, ...).</summary>
        string GetDataSourceDirectory(BaseConnectionDataSource dataSource);
    }
}
