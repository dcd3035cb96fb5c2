/*
 * Builds the sign-in settings and authentication contexts for logging in to the cloud service, and
 * wraps cloud data sources in web API clients. Both context factories accept optional parameters
 * and otherwise fall back to GetLoginParameters, which chooses the staging or the production set.
 * The windowed factory passes in an authentication window from LucidService. The windowless one
 * passes no window and attaches the web proxy from ProxyManager instead.
 */
using System;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CloudManager
    {
        public static DaldevelAuthenticationContext CreateAuthenticationContext(DaldevelLoginAuthenticationParameters parameters = null)
        {
            var browser = LucidService.GetLucidAuthenticationWindow();
            var authenticationParameters = parameters ?? GetLoginParameters();
            return new DaldevelAuthenticationContext(browser, authenticationParameters.Authority, authenticationParameters.RedirectUri, authenticationParameters.ClientID, authenticationParameters.Scope);
        }

        public static DaldevelAuthenticationContext CreateAuthenticationContextWindowless(DaldevelLoginAuthenticationParameters parameters = null)
        {
            var authenticationParameters = parameters ?? GetLoginParameters();
            // A null window is passed here, and the proxy is set only on this windowless variant,
            // not on the one built with a browser window.
            return new DaldevelAuthenticationContext(null, authenticationParameters.Authority, authenticationParameters.RedirectUri, authenticationParameters.ClientID, authenticationParameters.Scope) { WebProxy = ProxyManager.GetWebProxy() };
        }

        public static DaldevelLoginAuthenticationParameters GetLoginParameters()
        {
            // Both conditions must hold: a configured staging URL on a non-development computer
            // still gets the production parameters.
            if (SystemManager.IsDevelopmentComputer && OptionManager.Options.RDMOUrl.Contains("cloud.vendor-staging.example"))
            {
                return CreateDaldevelLoginStagingParameters();
            }

            return CreateDaldevelLoginProductionParameters();
        }

        /// <summary>
        /// This overload and the next are identical apart from the data source type; each stores
        /// the user name as the client's InitialUserName.
        /// </summary>
        public static RDMOWebApiClient CreateWebClient(ICloudDataSource dataSource, string userName)
        {
            return new RDMOWebApiClient(dataSource) { InitialUserName = userName };
        }

        public static RDMOWebApiClient CreateWebClient(RDMOConnectionDataSource dataSource, string userName)
        {
            return new RDMOWebApiClient(dataSource) { InitialUserName = userName };
        }

        private static DaldevelLoginAuthenticationParameters CreateDaldevelLoginProductionParameters()
        {
            return new DaldevelLoginAuthenticationParameters()
            {
                Authority = "https://login.vendor.example",
                ClientID = "<production-client-id>",
                RedirectUri = "https://login.vendor.example/op/success",
                Scope  = new [] { "openid", "profile", "email", "hub", "offline_access" },
            };
        }

        /// <summary>
        /// Differs from the production set only in authority and client ID; the redirect URI and
        /// scopes are the same.
        /// </summary>
        private static DaldevelLoginAuthenticationParameters CreateDaldevelLoginStagingParameters()
        {
            return new DaldevelLoginAuthenticationParameters()
            {
                Authority = "https://login.vendor-staging.example",
                ClientID = "<staging-client-id>",
                RedirectUri = "https://login.vendor.example/op/success",
                Scope = new[] { "openid", "profile", "email", "hub", "offline_access" },
            };
        }

        /// <summary>
        /// The setters are internal, so only code inside this assembly can fill these values; other
        /// callers can only read them.
        /// </summary>
        public class DaldevelLoginAuthenticationParameters
        {
            public string Authority { get; internal set; }
            public string ClientID { get; internal set; }
            public string RedirectUri { get; internal set; }
            public string[] Scope { get; internal set; }
        }
    }
}
