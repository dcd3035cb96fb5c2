/*
 * Connector descriptor for BeyondTrust Password Safe console entries; defines nothing of its own.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class BeyondTrustPasswordSafeConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
