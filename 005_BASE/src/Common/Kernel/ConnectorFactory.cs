/*
 * Creates a connector for a connection type descriptor through the registered IConnectorFactory,
 * resolved on each call.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Core;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Business.Connectors;

    // Static access to the registered IConnectorFactory (see ServiceContainer).
    public static class ConnectorFactory
    {
        public static IConnectorFactory Instance => ServiceContainer.Resolve<IConnectorFactory>();

        /// <summary>
        /// By default the connector is not embedded and subMode is null.
        /// </summary>
        public static BaseConnector ConnectorForConnectionTypeDescriptor(IConnectionTypeDescriptor descriptor, bool embedded = false, int? subMode = null)
            => Instance.ConnectorForConnectionTypeDescriptor(descriptor, embedded, subMode);
    }
}
