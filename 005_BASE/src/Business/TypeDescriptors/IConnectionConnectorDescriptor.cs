using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Ties a session type descriptor to the connector that opens its entries.
    /// </summary>
    public interface IConnectionConnectorDescriptor
    {
        ConnectionTypeDescriptor Descriptor { get; set; }

        void AfterClose(ConnectionResult connectionResult);

        void AfterConnect(Connection connection);

        BaseConnector CreateConnector(Connection connection, OpenConnectionMode openConnectionMode);

        string ExportToHtml(Connection connection, HtmlExportParameters parameters);
    }
}
