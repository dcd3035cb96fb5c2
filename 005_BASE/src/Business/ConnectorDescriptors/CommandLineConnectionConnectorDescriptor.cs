/*
 * Connector descriptor for command line entries; adds no behaviour to its base.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CommandLineConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
