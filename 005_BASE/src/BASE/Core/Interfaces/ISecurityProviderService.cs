using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISecurityProviderService : IService
    {
        ISecurityProvider Provider { get; }
        ISecurityProvider[] Providers { get; }
    }
}
