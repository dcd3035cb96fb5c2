/*
 * Applies proxy settings to a given System.Net WebRequest.
 */
using System.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IProxyService : IService
    {
        void ApplyProxy(WebRequest request);
    }
}
