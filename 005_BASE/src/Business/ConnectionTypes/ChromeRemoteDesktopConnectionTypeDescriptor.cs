/*
 * Describes the Chrome Remote Desktop connection type: it opens embedded, not as an external
 * application, and does not support connection overrides.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using Daldevel.RemoteDesktopManager.Managers;
    using Daldevel.RemoteDesktopManager.Properties;

    public class ChromeRemoteDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public ChromeRemoteDesktopConnectionTypeDescriptor()
            : base(BusinessResources.ConnectionType_ChromeRemoteDesktop, ConnectionType.ChromeRemoteDesktop, SvgNames.ChromeRemoteDesktop)
        {
            this.SupportExternal = false;
            this.SupportEmbedded = true;
            this.SupportConnectionOverrides = false;
        }
    }
}
