/*
 * HTTP message handler that adds a Bearer token taken from HubPersonalWebAuthentication to each
 * request. When the answer is 401 Unauthorized, it calls the windowless token refresh, sets the
 * header again and sends the same request one more time. The second response is returned whatever
 * its status.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class HubPersonalClientDelegate : DelegatingHandler
    {
        private readonly HubPersonalWebAuthentication webAuthentication;

        public HubPersonalClientDelegate(HubPersonalWebAuthentication webAuthentication)
        {
            this.webAuthentication = webAuthentication;
            // A new HttpClientHandler is made the inner handler, so each instance of this delegate
            // sends requests through its own handler.
            InnerHandler = new HttpClientHandler();
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            SetAuthenticationHeaderValue(request);

            var response = await base.SendAsync(request, cancellationToken);

            if (response.StatusCode != HttpStatusCode.Unauthorized) 
                return response;
            
            // If the refresh leaves BearerToken unchanged, the retry carries the same token that
            // was just rejected.
            webAuthentication.RefreshBearerTokenWithoutBrowserWindow();
            SetAuthenticationHeaderValue(request);

            return await base.SendAsync(request, cancellationToken);
        }

        private void SetAuthenticationHeaderValue(HttpRequestMessage request)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", webAuthentication.BearerToken);
        }
    }
}
