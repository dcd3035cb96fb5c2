/*
 * Forwards each static call to the IWebBrowserService that ServiceContainer resolves. Instance
 * asks the container on every access and keeps no reference, so whichever service is registered at
 * call time receives the URL, credentials or connection unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IWebBrowserService (see ServiceContainer).
    public static class WebBrowserService
    {
        public static IWebBrowserService Instance => ServiceContainer.Resolve<IWebBrowserService>();

        public static string InsertBasicAuthentication(string url, string userName, string domain, string password, bool urlEncode) => Instance.InsertBasicAuthentication(url, userName, domain, password, urlEncode);

        public static void OpenBrowser(string url) => Instance.OpenBrowser(url);

        public static void ResolveCustomAutoFillSettings(Connection connection) => Instance.ResolveCustomAutoFillSettings(connection);
    }
}
