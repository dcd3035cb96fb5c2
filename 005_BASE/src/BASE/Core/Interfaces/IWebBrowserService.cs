using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    // Web pages: opening them in the user's browser, and the values a web entry sends to a site.
    public interface IWebBrowserService : IService
    {
        string InsertBasicAuthentication(string url, string userName, string domain, string password, bool urlEncode);

        void OpenBrowser(string url);

        void ResolveCustomAutoFillSettings(Connection connection);
    }
}
