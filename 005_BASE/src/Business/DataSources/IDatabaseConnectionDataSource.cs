namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>A data source kept in a SQL database (SQLite, MySQL/MariaDB, SQL Server).</summary>
    public interface IDatabaseConnectionDataSource
    {
        string Database { get; }

        string ConnectionString { get; }

        SecuritySubDataSource Security { get; }
    }
}
