/*
 * Declares the platform service that supplies the browser used for interactive login.
 */
using IdentityModel.OidcClient.Browser;

namespace Hub.Core
{
    public interface IHubCoreService
    {
        IBrowser GetBrowser();
    }
}
