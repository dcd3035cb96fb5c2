namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business.DataSources;

    /// <summary>The kinds of data sources the program offers (one prototype of each).</summary>
    public interface IDataSourceTypeService : IService
    {
        BaseConnectionDataSource[] DataSourceTypes { get; }
    }
}
