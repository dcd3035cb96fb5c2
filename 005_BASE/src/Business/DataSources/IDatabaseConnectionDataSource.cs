namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>A data source kept in a database server, whose security part records failed saves.</summary>
    public interface IDatabaseConnectionDataSource
    {
        SecuritySubDataSource Security { get; }
    }
}
