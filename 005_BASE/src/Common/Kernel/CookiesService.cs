/*
 * Gets a cookie container for a URL from the registered ICookiesService, resolved on each call and
 * returned unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using System.Net;

    // Static access to the registered ICookiesService (see ServiceContainer).
    public static class CookiesService
    {
        public static ICookiesService Instance => ServiceContainer.Resolve<ICookiesService>();

        public static CookieContainer GetCookieContainer(string url) => Instance.GetCookieContainer(url);
    }
}
