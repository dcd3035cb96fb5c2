/*
 * Does for HubCredentialWebAuthentication what HubClientDelegate does for HubWebAuthentication:
 * each request through this handler carries a bearer token, and responses are decompressed from
 * gzip or deflate by the inner HttpClientHandler.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Hub.Clients;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubClientCredentialDelegate : DelegatingHandler
    {
        private readonly HubCredentialWebAuthentication webAuthentication;

        public HubClientCredentialDelegate(HubCredentialWebAuthentication webAuthentication)
        {
            this.webAuthentication = webAuthentication;
            InnerHandler = new HttpClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };
        }

        /// <summary>
        /// On a 401 it refreshes the token without opening a browser window and resends once;
        /// whatever the retry returns, including another 401, goes back to the caller.
        /// </summary>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            SetAuthenticationHeaderValue(request);
            var response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            webAuthentication.RefreshBearerTokenWithoutBrowserWindow();
            SetAuthenticationHeaderValue(request);
            return await base.SendAsync(request, cancellationToken);
        }

        /// <summary>
        /// The Authorization header is replaced, not added to, so the retry overwrites the stale
        /// token.
        /// </summary>
        private void SetAuthenticationHeaderValue(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", webAuthentication.BearerToken);
        }
    }
}
