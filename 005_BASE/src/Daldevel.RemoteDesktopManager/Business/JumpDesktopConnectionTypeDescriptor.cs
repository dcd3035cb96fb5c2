/*
 * Registers the JumpDesktop type with its resource display name, ConnectionType.JumpDesktop and
 * its SVG icon, and overrides nothing, so every behaviour comes from ConnectionTypeDescriptor.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class JumpDesktopConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public JumpDesktopConnectionTypeDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_JumpDesktop, Daldevel.RemoteDesktopManager.ConnectionType.JumpDesktop, Daldevel.RemoteDesktopManager.Managers.SvgNames.JumpDesktop)
        {
        }
    }
}
