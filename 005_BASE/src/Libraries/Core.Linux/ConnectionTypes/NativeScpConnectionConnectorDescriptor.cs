/*
 * Adds nothing to ConnectionConnectorDescriptor, so every connector decision for this type is
 * inherited unchanged.
 */
using Core;
using Core.Console;
using Daldevel.RemoteDesktopManager.Business.Connectors;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class NativeScpConnectionConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
