/*
 * Connector descriptor for Azure Table Storage entries; adds nothing to its base.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureTableStorageConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
