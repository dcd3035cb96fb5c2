/*
 * Forwards each sign-in and web-client request to CloudManager and keeps no state of its own. The
 * only step added here is picking the ClientID out of the login parameters.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Sign-in to the vendor's online services and their web clients (see <see cref="CloudManager"/>).</summary>
    public class CloudService : ICloudService
    {
        public string ServiceName => nameof(CloudService);

        public DaldevelAuthenticationContext CreateAuthenticationContext()
        {
            return CloudManager.CreateAuthenticationContext();
        }

        public DaldevelAuthenticationContext CreateAuthenticationContextWindowless()
        {
            return CloudManager.CreateAuthenticationContextWindowless();
        }

        public IRDMOClient CreateWebClient(ICloudDataSource dataSource, string userName)
        {
            return CloudManager.CreateWebClient(dataSource, userName);
        }

        public string GetLoginParametersClientID()
        {
            // Only the ClientID of the parameters that CloudManager returns is exposed; the rest
            // of the login parameters stay with the manager.
            return CloudManager.GetLoginParameters().ClientID;
        }
    }
}
