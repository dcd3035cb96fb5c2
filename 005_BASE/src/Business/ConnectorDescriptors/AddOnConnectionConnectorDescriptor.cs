/*
 * Creates connectors for add-on connection types and runs the add-on's close hook after a session
 * ends. The descriptor is read as AddOnConnectionTypeDescriptor. The connector factory receives it
 * with an embedded flag chosen from the requested mode, the entry's OpenEmbedded setting and what
 * the type supports.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Business.Connectors;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

    public class AddOnConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
        public AddOnConnectionTypeDescriptor AddOnDescriptor => this.Descriptor as AddOnConnectionTypeDescriptor;

        public override void AfterClose(ConnectionResult connectionResult)
        {
            base.AfterClose(connectionResult);

            // The base close handling runs first. The add-on hook is skipped when there is no
            // result or no connection, and also when SessionAddOn2 is null.
            if (connectionResult?.Connection == null)
            {
                return;
            }

            this.AddOnDescriptor.SessionAddOn2?.AfterClose(connectionResult.Connection.AddOn.Properties);
        }

        protected override BaseConnector CreateConnector(Core.IConnectorFactory connectorFactory, Connection connection, OpenConnectionMode openConnectionMode)
        {
            if (openConnectionMode == OpenConnectionMode.External && this.Descriptor.SupportExternal)
            {
                return connectorFactory.ConnectorForAddOnConnectionTypeDescriptor(this.AddOnDescriptor, false, null);
            }

            // The order of checks matters. An explicit external request wins if the type supports
            // external. Otherwise the connector is embedded when embedded mode is requested or
            // OpenEmbedded is set, provided the type supports embedding. Example: a non-external
            // mode with OpenEmbedded true on an embeddable type gives an embedded connector. Every
            // other case falls back to external.
            if ((openConnectionMode == OpenConnectionMode.Embedded || connection.OpenEmbedded) && this.Descriptor.SupportEmbedded)
            {
                return connectorFactory.ConnectorForAddOnConnectionTypeDescriptor(this.AddOnDescriptor, true, null);
            }

            return connectorFactory.ConnectorForAddOnConnectionTypeDescriptor(this.AddOnDescriptor, false, null);
        }
    }
}
