/*
 * Connector descriptor for BoxNet entries; relies entirely on the base class.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class BoxNetConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
