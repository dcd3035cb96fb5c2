/*
 * Connector descriptor for Citrix entries; inherits everything from its base class.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CitrixConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
