/*
 * Connector descriptor for Active Directory console entries; adds nothing to its base class.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ActiveDirectoryConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
