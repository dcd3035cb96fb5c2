/*
 * Connector descriptor for Chrome Remote Desktop entries, adding no members to its base.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class ChromeRemoteDesktopConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
