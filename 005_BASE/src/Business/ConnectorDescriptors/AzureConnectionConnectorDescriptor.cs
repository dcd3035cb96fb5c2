/*
 * Connector descriptor for Azure entries, with no members beyond those of its base class.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class AzureConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
