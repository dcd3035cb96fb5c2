namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;

    public static partial class FileService
    {
        public static string GetDataSourceDirectory(BaseConnectionDataSource dataSource) => Instance.GetDataSourceDirectory(dataSource);
    }
}
