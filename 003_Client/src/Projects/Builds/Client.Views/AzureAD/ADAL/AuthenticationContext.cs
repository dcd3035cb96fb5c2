/*
 * Runs the OAuth2 authorization-code flow against an Azure AD tenant. AcquireTokenAsync opens the
 * authorize URL built by BuildAuthorizeUrl in the passed web UI, and a navigation handler watches
 * for the redirect URI and reads the code or error from its query. A code is then posted to the
 * token endpoint by RedeemCodeAsync, and the result carries the access token and a display ID read
 * from the ID token's claims. Both endpoints are built from the authority plus the tenant ID by
 * Endpoint.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Daldevel.ADAL
{
    /// <summary>
    /// Signs a user in to Azure AD with the authorization-code flow: the sign-in page is shown in a browser window,
    /// the code the page hands to the redirect URI is exchanged for tokens at the tenant's token endpoint.
    /// </summary>
    public class AuthenticationContext
    {
        private readonly Uri authority;
        private readonly string clientID;
        private readonly Uri redirectUri;
        private readonly string resourceID;
        private readonly string tenantID;
        private readonly string userName;

        public AuthenticationContext(Uri authority, string tenantID, string resourceID, string clientID, Uri redirectUri, string userName)
        {
            this.authority = authority;
            this.tenantID = tenantID;
            this.resourceID = resourceID;
            this.clientID = clientID;
            this.redirectUri = redirectUri;
            this.userName = userName;
        }

        /// <summary>Shows the sign-in page in the window and, once it reaches the redirect URI, gets the tokens. Null when the user quits.</summary>
        public async Task<AuthenticationResult> AcquireTokenAsync(IWebUI webUI)
        {
            // A random value per call, sent in the authorize request and expected back on the
            // redirect, so that only the answer to this request is accepted.
            string state = Guid.NewGuid().ToString("N");
            string code = null;
            string error = null;

            webUI.OnNavigating += (sender, uri, html) =>
            {
                // Pages other than the redirect URI, matched by prefix and ignoring case, are
                // ignored.
                if (uri == null || !uri.ToString().StartsWith(this.redirectUri.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                var query = HttpUtility.ParseQueryString(uri.Query);
                // With a different or missing state, code and error stay null and the window is
                // still closed, so the call returns null.
                if (query["state"] == state)
                {
                    code = query["code"];
                    // The readable description is preferred over the bare error code.
                    error = query["error_description"] ?? query["error"];
                }

                webUI.Close();
            };

            webUI.Open(this.BuildAuthorizeUrl(state));

            // Code and error are read once Open returns; they hold values only if the handler has
            // seen a matching redirect by then.
            if (!string.IsNullOrEmpty(error))
            {
                throw new InvalidOperationException(error);
            }

            // A null result means no code came back, for example when the window was closed before
            // the redirect.
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            return await this.RedeemCodeAsync(code).ConfigureAwait(false);
        }

        private string BuildAuthorizeUrl(string state)
        {
            var parameters = new StringBuilder();
            parameters.Append("response_type=code");
            parameters.Append("&client_id=").Append(Uri.EscapeDataString(this.clientID));
            parameters.Append("&redirect_uri=").Append(Uri.EscapeDataString(this.redirectUri.ToString()));
            parameters.Append("&resource=").Append(Uri.EscapeDataString(this.resourceID));
            // The state is a hex GUID string, so it needs no escaping.
            parameters.Append("&state=").Append(state);
            if (!string.IsNullOrEmpty(this.userName))
            {
                // Sent only when a user name is known, so the sign-in page can suggest it.
                parameters.Append("&login_hint=").Append(Uri.EscapeDataString(this.userName));
            }

            return this.Endpoint("authorize") + "?" + parameters;
        }

        private string Endpoint(string name)
        {
            // Slashes around the tenant ID are trimmed so the relative path has one separator, for
            // example tenant "/abc/" gives "abc/oauth2/token" resolved against the authority.
            return new Uri(this.authority, this.tenantID.Trim('/') + "/oauth2/" + name).ToString();
        }

        private async Task<AuthenticationResult> RedeemCodeAsync(string code)
        {
            var form = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "client_id", this.clientID },
                { "code", code },
                { "redirect_uri", this.redirectUri.ToString() },
                { "resource", this.resourceID },
            };

            using (var client = new HttpClient())
            using (var response = await client.PostAsync(this.Endpoint("token"), new FormUrlEncodedContent(form)).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject json = JObject.Parse(body);
                if (!response.IsSuccessStatusCode)
                {
                    // The error description from the JSON body is preferred over the HTTP reason
                    // phrase.
                    throw new InvalidOperationException((string)json["error_description"] ?? response.ReasonPhrase);
                }

                string idToken = (string)json["id_token"];
                return new AuthenticationResult
                {
                    AccessToken = (string)json["access_token"],
                    UserInfo = new UserInfo { DisplayableId = ReadDisplayableId(idToken) ?? this.userName },
                };
            }
        }

        private static string ReadDisplayableId(string idToken)
        {
            string[] parts = (idToken ?? string.Empty).Split('.');
            if (parts.Length < 2)
            {
                return null;
            }

            // The claims part of the ID token is base64url text, so its URL-safe characters are
            // mapped back to standard base64 ones.
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four: for example a length of 10 gets (4 - 2) % 4 = 2 "="
            // characters to reach 12, and a length of 12 gets none.
            payload = payload.PadRight(payload.Length + ((4 - (payload.Length % 4)) % 4), '=');
            JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            // The first claim present is taken, in the order upn, email, unique_name, name; null
            // when none is present.
            return (string)claims["upn"] ?? (string)claims["email"] ?? (string)claims["unique_name"] ?? (string)claims["name"];
        }
    }
}
