/*
 * Connector descriptor for AWS console entries; it inherits all behaviour from the base.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class AwsConsoleConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
