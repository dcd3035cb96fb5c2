/*
 * Exposes the current ISecurityProvider and the array of available providers; the interface is
 * declared partial.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public partial interface ISecurityProviderService : IService
    {
        ISecurityProvider Provider { get; }
        ISecurityProvider[] Providers { get; }
    }
}
