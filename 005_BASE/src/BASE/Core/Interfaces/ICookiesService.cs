using System.Net;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Cookies kept for the web sign-ins of the program, one container per site.</summary>
    public interface ICookiesService : IService
    {
        CookieContainer GetCookieContainer(string url);
    }
}
