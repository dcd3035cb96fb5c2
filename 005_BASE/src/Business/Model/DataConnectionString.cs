namespace Daldevel.RemoteDesktopManager.Business
{
    // A database connection string with the kind of source and provider it is written for.
    public class DataConnectionString
    {
        public string ConnectionString { get; set; } = string.Empty;

        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public override string ToString()
        {
            return this.ConnectionString;
        }
    }
}
