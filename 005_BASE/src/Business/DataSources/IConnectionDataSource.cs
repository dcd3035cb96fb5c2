using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A store of entries: what every data source offers.</summary>
    public interface IConnectionDataSource
    {
        Guid ID { get; }

        string Name { get; }

        DataSourceType DataSourceType { get; }

        bool DeleteConnection(Connection connection);

        Connection[] GetConnections();

        bool? SaveConnection(Connection connection);
    }
}
