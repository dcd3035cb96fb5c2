/*
 * Signs a user in against an OpenID Connect authority, using the authorization code flow with a
 * SHA-256 code challenge. Every operation first discovers the authority's endpoints, waiting at
 * most five seconds. Authenticate then tries a silent request with stored cookies, and falls back
 * to an embedded browser dialog if that fails. Both paths end in GetLoginParameters, which trades
 * the code for tokens, reads the identity claims, can store the refresh token under the username,
 * and records the username-to-subject mapping in a static cache shared by all instances. Password
 * and refresh-token grants are also offered; they block on their calls and return empty values
 * when the request fails.
 */
using Daldevel.Cloud.ApiWrapper;
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Managers;
using IdentityModel;
using IdentityModel.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using KeyValuePair = System.Collections.Generic.KeyValuePair<string, string>;


namespace Daldevel.RemoteDesktopManager.Business.WebAuthentication
{
    public class WebAuthentication
    {
        /// <summary>
        /// Username to subject id, shared by every instance. It is filled by GetLoginParameters and
        /// GetUserIDFromUsername, both of which check for the key before adding.
        /// </summary>
        private static readonly Dictionary<string, string> userIds = new Dictionary<string, string>();

        public DaldevelAuthenticationContext AuthenticationContext { get; }

        public WebAuthentication(DaldevelAuthenticationContext context)
        {
            AuthenticationContext = context;
        }

        /// <summary>
        /// Resource-owner password grant, with the client id sent in the request body. Returns the
        /// access token, or an empty string on an error response or an exception. GetEndpoints runs
        /// outside the try, so a discovery failure still throws.
        /// </summary>
        public string ApplicationPasswordToken(string username, string password)
        {
            var endpoints = GetEndpoints();
            var client = GetClient();
            try
            {
                var tokenResponse = client.RequestPasswordTokenAsync(new()
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    UserName = username,
                    Password = password,
                    Parameters = new Dictionary<string, string>()
                }).Result;

                return tokenResponse.IsError ? string.Empty : tokenResponse.AccessToken;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return string.Empty;
            }
        }

        public WebAuthenticationUser Authenticate(string defaultUser, bool persistToken = true, Dictionary<string, string> extraAuthenticationParameters = null)
        {
            var endpoints = GetEndpoints();

            var cookieContainer = GetCookieContainer(endpoints.AuthorizeEndpoint);
            // With no cookies for the authorize endpoint, or when a prompt is forced, a silent
            // attempt cannot succeed, so the browser is used directly.
            if (cookieContainer.Count == 0 ||
                AuthenticationContext.ForcePrompt)
            {
                return WebBrowserAuth(endpoints, defaultUser, persistToken, extraAuthenticationParameters);
            }

            var codeVerifier = GetCodeVerifier();
            var requestUrl = GetRequestUrl(endpoints, codeVerifier, defaultUser, extraAuthenticationParameters);

            // The default handler follows redirects, so the final request URI shows where the
            // authority sent the silent request. If it landed on the redirect URI, the URL carries
            // the authorization code.
            var response = GetClient(cookieContainer).GetAsync(requestUrl).Result;
            var responseUrl = response.RequestMessage.RequestUri.ToString();
            // Both a success status and a final URL containing RedirectUri are needed. Anything
            // else, such as a redirect to a login page, falls back to the interactive browser.
            if (!response.IsSuccessStatusCode ||
                !responseUrl.Contains(AuthenticationContext.RedirectUri))
            {
                return WebBrowserAuth(endpoints, defaultUser, persistToken, extraAuthenticationParameters);
            }

            return GetLoginParameters(responseUrl, endpoints, codeVerifier, persistToken);
        }

        /// <summary>
        /// Builds a fresh client on each call. A custom handler is used only when a proxy or a
        /// cookie container is involved; otherwise a plain HttpClient is returned.
        /// </summary>
        private HttpClient GetClient(CookieContainer container = null)
        {
            var hasSpecialConfiguration = false;
            var clientHandler = new HttpClientHandler();
            if (this.AuthenticationContext.WebProxy != null)
            {
                hasSpecialConfiguration = true;
                clientHandler.Proxy = this.AuthenticationContext.WebProxy;
                clientHandler.UseProxy = true;
            }

            if (container != null)
            {
                hasSpecialConfiguration = true;
                clientHandler.CookieContainer = container;
            }

            if (!hasSpecialConfiguration)
            {
                return new HttpClient();
            }

            return new HttpClient(clientHandler);
        }

        /// <summary>
        /// The same verifier must be hashed into the challenge by GetRequestUrl and then sent back
        /// unhashed by GetLoginParameters, so each flow keeps one value throughout.
        /// </summary>
        private string GetCodeVerifier()
        {
            return CryptoRandom.CreateUniqueId();
        }

        /// <summary>
        /// A cache hit returns at once. Otherwise the stored refresh token is redeemed, the
        /// userinfo endpoint is queried with the new access token, and the sub claim is taken. Only
        /// on success is the id cached and the rotated refresh token stored. A missing sub returns
        /// null and caches nothing, so the next call tries the network again. No stored token also
        /// gives null.
        /// </summary>
        public string GetUserIDFromUsername(string username)
        {
            if (userIds.ContainsKey(username))
            {
                return userIds[username];
            }

            var refreshToken = OptionManager.Options.GetLucidRefreshToken(username);
            if (refreshToken != null)
            {
                var endpoints = GetEndpoints();
                // On failure RefreshToken returns empty strings, so an empty access token is then
                // sent to userinfo.
                var response = this.RefreshToken(refreshToken);
                var accessToken = response.AccessToken;
                var newRefreshToken = response.RefreshToken;

                HttpClient client = new HttpClient();
                var userInfoRequest = new UserInfoRequest
                {
                    Address = endpoints.UserInfoEndpoint,
                    Token = accessToken
                };

                var claims = client.GetUserInfoAsync(userInfoRequest).Result.Claims;
                var userID = claims?.FirstOrDefault(x => x.Type == JwtClaimTypes.Subject)?.Value;
                if (userID == null)
                {
                    return null;
                }

                userIds.Add(username, userID);

                OptionManager.Options.AddLucidRefreshToken(username, newRefreshToken);
                return userID;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Returns the rotated refresh token, the access token and its lifetime in seconds. An
        /// error response or an exception gives two empty strings and 0.
        /// </summary>
        public (string RefreshToken, string AccessToken, int ExpiresIn) RefreshToken(string token)
        {
            var endpoints = GetEndpoints();
            var client = GetClient();
            try
            {
                var tokenResponse = client.RequestRefreshTokenAsync(new()
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = token,
                    Parameters = new Dictionary<string, string>()
                }).Result;

                return tokenResponse.IsError ? (string.Empty, string.Empty, 0) :
                    (tokenResponse.RefreshToken, tokenResponse.AccessToken, tokenResponse.ExpiresIn);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return (string.Empty, string.Empty, 0);
            }
        }

        /// <summary>
        /// Same refresh grant, but with the client id from the cloud service instead of the
        /// authentication context, and without the lifetime.
        /// </summary>
        public (string RefreshToken, string AccessToken) RefreshTokenWithoutAuthenticationContext(string token)
        {
            var endpoints = GetEndpoints();
            var client = GetClient();
            try
            {
                var tokenResponse = client.RequestRefreshTokenAsync(new()
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = Kernel.CloudService.GetLoginParametersClientID(),
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,
                    RefreshToken = token,
                    Parameters = new Dictionary<string, string>()
                }).Result;

                return tokenResponse.IsError ? (string.Empty, string.Empty) :
                    (tokenResponse.RefreshToken, tokenResponse.AccessToken);
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
                return (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Discovery runs on one task and a five-second sleep on another. WaitAny returns index 1
        /// when the sleep finishes first, which is only logged. Whether the call fails depends on
        /// whether discovery has been assigned by then. For example, if discovery needs seven
        /// seconds, it is still null at five and an exception is thrown, while the discovery task
        /// keeps running. An error response throws the same exception.
        /// </summary>
        private Endpoints GetEndpoints()
        {
            var discoveryClient = GetClient();
            DiscoveryDocumentResponse discovery = null;

            var discoveryTask = Task.Run(() =>
            {
                discovery = discoveryClient.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest()
                {
                    Address = AuthenticationContext.Authority,
                    Policy = new DiscoveryPolicy()
                }).Result;
            });

            var timeOutTask = Task.Run(() =>
            {
                Thread.Sleep(5 * 1000);
            });

            if (Task.WaitAny(discoveryTask, timeOutTask) == 1)
            {
                LogManager.LogError("GetEndpoints timeout reached.");
            }

            if (discovery == null)
                throw new Exception("Unable to connect to Daldevel account.");

            if (discovery.IsError)
                throw new Exception("Unable to connect to Daldevel account.");

            return new Endpoints(discovery);
        }

        /// <summary>
        /// Parses the authorization code from the redirect URL and exchanges it at the token
        /// endpoint, using the same redirect URI and code verifier that built the request. No
        /// claims from the identity token means null is returned.
        /// </summary>
        private WebAuthenticationUser GetLoginParameters(string url, Endpoints endpoints, string codeVerifier, bool persistToken = true)
        {
            AuthorizeResponse response = new AuthorizeResponse(url);

            var client = GetClient();

            var result = Task.Run(() =>
            {
                return client.RequestAuthorizationCodeTokenAsync(new()
                {
                    Address = endpoints.TokenEndpoint,
                    ClientId = AuthenticationContext.ClientID,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,

                    Code = response.Code,
                    RedirectUri = AuthenticationContext.RedirectUri,
                    CodeVerifier = codeVerifier,
                    Parameters = new Dictionary<string, string>()
                });
            }).Result;

            var claims = UserClaims.FromIdentityToken(result.IdentityToken, AuthenticationContext.ClientID, endpoints);
            if (claims == null)
            {
                return null;
            }

            if (persistToken)
            {
                // Stored under the username claim, the same key GetUserIDFromUsername later reads.
                OptionManager.Options.AddLucidRefreshToken(claims.GetClaimValue("username"), result.RefreshToken);
            }

            // Guards the Add, which would throw if the username were already cached.
            if (!userIds.ContainsKey(claims.GetClaimValue("username")))
            {
                userIds.Add(claims.GetClaimValue("username"), claims.GetClaimValue("sub"));
            }

            // Email is filled from the username claim, and UserId from sub.
            return new WebAuthenticationUser
            {
                AuthenticationContext = AuthenticationContext,
                BearerToken = result.AccessToken,
                RefreshToken = result.RefreshToken,
                Email = claims.GetClaimValue("username"),
                GravatarImageUrl = claims.GetClaimValue("picture"),
                PrivateKeyBase64Url = claims.GetClaimValue("private_key"),
                UserId = claims.GetClaimValue("sub"),
            };
        }

        /// <summary>
        /// Builds the authorize URL. The code challenge is the base64url form of SHA-256 over the
        /// UTF-8 bytes of the verifier, declared as method S256. Fresh 16-character nonce and state
        /// values are added on every call, along with the client id, the space-joined scopes and
        /// the redirect URI.
        /// </summary>
        private string GetRequestUrl(Endpoints endpoints, string codeVerifier, string defaultUser, Dictionary<string, string> extraParameters)
        {
            string codeChallenge;
            using (var sha256 = SHA256.Create())
            {
                codeChallenge = Base64Url.Encode(sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier)));
            }

            var parameters = new Dictionary<string, string>
            {
                { "response_type", "code" },
                { "nonce", CryptoRandom.CreateUniqueId(16) },
                { "state", CryptoRandom.CreateUniqueId(16) },
                { "code_challenge", codeChallenge },
                { "code_challenge_method", "S256" },
                { "client_id", AuthenticationContext.ClientID },
                { "scope", string.Join(" ", AuthenticationContext.Scope) },
                { "redirect_uri", AuthenticationContext.RedirectUri }
            };

            // login_hint is added only for a non-empty user, and prompt=login only when a prompt
            // is forced.
            if (!string.IsNullOrEmpty(defaultUser))
            {
                parameters.Add("login_hint", defaultUser);
            }

            if (AuthenticationContext.ForcePrompt)
            {
                parameters.Add("prompt", "login");
            }

            try
            {
                // Reading MachineName can throw, so it is wrapped in a try. A missing host name
                // just leaves the parameter out rather than stopping sign-in.
                var hostName = System.Environment.MachineName;
                if (!string.IsNullOrEmpty(hostName))
                {
                    parameters.Add("hostname", hostName);
                }
            }
            catch (Exception)
            {
                // Nothing to do
            }

            if (extraParameters != null)
            {
                // Extra parameters never replace standard ones. For example, extras of client_id
                // and foo add only foo.
                foreach (var keyValue in extraParameters.Where(keyValue => !parameters.ContainsKey(keyValue.Key)))
                {
                    parameters.Add(keyValue.Key, keyValue.Value);
                }
            }

            var request = new RequestUrl(endpoints.AuthorizeEndpoint);
            return request.Create(parameters);
        }

        private CookieContainer GetCookieContainer(string url)
        {
            return Kernel.CookiesService.GetCookieContainer(url);
        }

        /// <summary>
        /// Returns null when no browser is configured. The navigation handler captures the first
        /// URL containing RedirectUri and closes the browser. Only an OK result from the dialog
        /// leads to the token exchange with that URL; any other result returns null.
        /// </summary>
        private WebAuthenticationUser WebBrowserAuth(Endpoints endpoints, string defaultUser, bool persistToken = true, Dictionary<string, string> extraAuthenticationParameters = null)
        {
            var codeVerifier = GetCodeVerifier();
            var requestUrl = GetRequestUrl(endpoints, codeVerifier, defaultUser, extraAuthenticationParameters);

            var browser = AuthenticationContext.Browser;
            if (browser == null)
            {
                return null;
            }

            string responseUrl = string.Empty;

            browser.OnNavigating += (sender, uri) =>
            {
                if (!uri.ToString().Contains(AuthenticationContext.RedirectUri))
                    return;

                responseUrl = uri.ToString();
                sender.Close();
            };

            browser.Open(requestUrl);

            if (((IAuthenticationDialog)browser).ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return GetLoginParameters(responseUrl, endpoints, codeVerifier, persistToken);
            }

            return null;
        }
    }

    /// <summary>
    /// Adds the private key and user id, read from the private_key and sub claims, to the base
    /// login credentials.
    /// </summary>
    public class WebAuthenticationUser : DaldevelLoginCredentials
    {
        public string PrivateKeyBase64Url { get; set; }
        public string UserId { get; set; }
    }
}
