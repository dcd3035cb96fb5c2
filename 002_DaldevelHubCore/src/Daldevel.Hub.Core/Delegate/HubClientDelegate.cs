/*
 * Puts the named user's bearer access token on each outgoing request. On a 401 it refreshes the
 * tokens at the token endpoint, writes the new pair back into the shared
 * LucidAuthenticationInformation and resends once. The user's entry is looked up again on every
 * send, so a token replaced elsewhere is used on the next request. Errors from the refresh and
 * from the resend go to HubAuthenticationManager.OnHandleException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using IdentityModel.Client;
using Daldevel.Hub.Core.Authentication;
using Newtonsoft.Json;

namespace Daldevel.Hub.Core.Delegate
{
    public class HubClientDelegate : DelegatingHandler
    {
        private Func<Exception> logErrorFunc { get; set; }
        private string username { get; set; }

        public HubClientDelegate(string username, Func<Exception> logErrorFunc = null)
        {
            // Responses compressed with gzip or deflate are decompressed by the inner handler that
            // this delegate forwards to.
            InnerHandler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            };

            this.logErrorFunc = logErrorFunc;

            this.username = username;
        }

        /// <summary>
        /// Returns (refresh, access), or two empty strings in these cases: the token endpoint is
        /// empty, the user is not registered, the token server reports an error, or any exception
        /// is thrown. The client ID comes from the user's LucidContext and is sent in the post
        /// body.
        /// </summary>
        public async Task<(string refreshToken, string accessToken)> RefreshTokenWithoutAuthenticationContext(string refreshToken)
        {
            var client = new HttpClient();
            try
            {
                var tokenEndpoint = await LucidAuthenticationManager.GetTokenEndpoint(username);

                if (tokenEndpoint == string.Empty)
                {
                    HubAuthenticationManager.OnHandleException?.Invoke(this, new Exception("Unable to connect to Fabrikam account."));
                    return (string.Empty, string.Empty);
                }

                var lucidContext = LucidAuthenticationManager.LucidAuthenticationInformations?.FirstOrDefault(a => a.CurrentUserEmail == username);

                if (lucidContext == null)
                {
                    return (string.Empty, string.Empty);
                }

                var tokenResponse = await client.RequestRefreshTokenAsync(new RefreshTokenRequest
                {
                    Address = tokenEndpoint,
                    ClientId = lucidContext.LucidContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = refreshToken,
                    Parameters = new System.Collections.Generic.Dictionary<string, string>()
                });

                if (tokenResponse.IsError)
                {
                    return (string.Empty, string.Empty);
                }

                return (tokenResponse.RefreshToken, tokenResponse.AccessToken);
            }
            catch (System.Exception ex)
            {
                HubAuthenticationManager.OnHandleException?.Invoke(this, ex);

                return (string.Empty, string.Empty);
            }
        }
        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var lucidAuthInformation = LucidAuthenticationManager.LucidAuthenticationInformations?.FirstOrDefault(a => a.CurrentUserEmail == username);

            if (lucidAuthInformation == null)
            {
                // No request goes out when the user has no stored information; the caller gets a
                // 401 built locally.
                return new HttpResponseMessage(HttpStatusCode.Unauthorized);
            }

            SetAuthenticationHeaderValue(request, lucidAuthInformation);

            var response = await base.SendAsync(request, cancellationToken);

            // Only a 401 triggers a refresh; any other status, success or failure, is returned
            // unchanged.
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            (var refreshToken, var accessToken) = await RefreshTokenWithoutAuthenticationContext(lucidAuthInformation.LucidContext.Tokens.RefreshToken);

            // When the refresh fails, the original 401 response is returned.
            if (string.IsNullOrEmpty(accessToken))
            {
                return response;
            }

            // The tokens are written back to the shared object, so later requests and other
            // clients for the same email use the new pair.
            lucidAuthInformation.LucidContext.Tokens.AccessToken = accessToken;
            lucidAuthInformation.LucidContext.Tokens.RefreshToken = refreshToken;

            SetAuthenticationHeaderValue(request, lucidAuthInformation);

            try
            {
                // The same request object is sent again with the replaced Authorization header; an
                // exception here is reported and then rethrown.
                return await base.SendAsync(request, cancellationToken);
            }
            catch (Exception ex)
            {
                HubAuthenticationManager.OnHandleException?.Invoke(this, ex);
                throw;
            }
        }

        private void SetAuthenticationHeaderValue(HttpRequestMessage request, LucidAuthenticationInformation lucidAuthInformation)
        {
            if (lucidAuthInformation == null)
            {
                return;
            }

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", lucidAuthInformation.LucidContext.Tokens.AccessToken);
        }
    }
}
