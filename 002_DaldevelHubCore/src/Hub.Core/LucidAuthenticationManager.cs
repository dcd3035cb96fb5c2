/*
 * Runs an interactive OpenID Connect authorization-code login through a browser taken from the
 * static HubCoreService. It sends a freshly generated public key with the authorize request, then
 * stores the returned tokens and user claims in a static list keyed by email. GetLoginParameters
 * picks the authority, client id and redirect URI; the authority is kept so later discovery can
 * use it. GetTokenEndpoint finds a stored entry by email and resolves the token endpoint once,
 * caching it on that entry. HubCoreService must be assigned before AuthenticateWithLucid runs,
 * since the options read its browser.
 */
using Daldevel.Cryptography;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Hub.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Utils;
using Newtonsoft.Json;

namespace Daldevel.Hub.Core.Authentication
{
    public static class LucidAuthenticationManager
    {
        public static global::Hub.Core.IHubCoreService HubCoreService { get; set; }
        /// <summary>
        /// Holds at most one entry per email, because each successful login replaces the earlier
        /// entry for the same address.
        /// </summary>
        public static List<LucidAuthenticationInformation> LucidAuthenticationInformations { get; set; } = new List<LucidAuthenticationInformation>();

        /// <summary>
        /// On an exception it returns only that exception; on a protocol error it returns only the
        /// result; on success it returns the result and the stored information.
        /// </summary>
        public static (LoginResult loginResult, LucidAuthenticationInformation lucidAuthInformation, Exception exception) AuthenticateWithLucid(string host, object lucidCryptoProvider, string username = "", bool isStaging = false)
        {
            LucidAuthenticationInformation lucidAuthInformation = new LucidAuthenticationInformation();
            var loginParameters = GetLoginParameters(host, isStaging);
            lucidAuthInformation.LucidContext = new LucidContext(loginParameters.authority)
            {
                Tokens = new LucidTokens(),
                ClientID = loginParameters.lucidClientId
            };

            // A new key pair is made for every login; only its public half leaves this method, and
            // the whole pair stays on the stored information.
            lucidAuthInformation.KeyPair = Cryptography.Managed.GenerateKeyPair();
            // The offline_access scope requests the refresh token that is copied further down.
            var options = new OidcClientOptions()
            {
                Authority = loginParameters.authority,
                ClientId = lucidAuthInformation.LucidContext.ClientID,
                RedirectUri = loginParameters.redirectUri,
                Scope = "openid profile email hub offline_access lucid:user:pubkey",
                Browser = HubCoreService.GetBrowser(),
                Flow = OidcClientOptions.AuthenticationFlow.AuthorizationCode
            };
            
            var client = new OidcClient(options);
            // The public key is Base64url-encoded and sent with the authorize request as an extra
            // front-channel parameter.
            var parameters = new Dictionary<string, string>
            {
                { "public_key", Cryptography.Utils.EncodeToBase64UrlString(lucidAuthInformation.KeyPair.PublicKey) }
            };
            if (!string.IsNullOrEmpty(username))
            {
                parameters.Add("login_hint", username);
            }
            var loginRequest = new LoginRequest
            {
                BrowserDisplayMode = DisplayMode.Visible,
                FrontChannelExtraParameters = parameters
            };

            LoginResult result = null;
            Exception exception = null;

            // The async lambda writes its outcome into the captured locals, and the calling thread
            // reads them instead of awaiting loginTask.
            var loginTask = Task.Factory.StartNew(async () =>
            {
                try
                {
                    var res = await client.LoginAsync(loginRequest);
                    result = res;
                }
                catch (Exception e)
                {
                    exception = e;
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

            // Blocks the calling thread, checking every 10 ms, until LoginAsync has produced a
            // result or recorded an exception.
            while (result == null)
            {
                System.Threading.Thread.Sleep(10);
                if (exception != null)
                {
                    return (result, null, exception);
                }
            }

            // The loop only exits with a non-null result, so in practice this checks IsError.
            if (result == null || result.IsError)
            {
                return (result, null, null);
            }

            lucidAuthInformation.Authority = loginParameters.authority;
            // The private_key claim is optional: if it is absent, the value is null.
            lucidAuthInformation.EncryptedUserPrivateKey = result.User?.Claims?.FirstOrDefault(claim => claim.Type == "private_key")?.Value;
            // Single throws if there is no sub claim or more than one. A missing claim list gives
            // an empty string, which Guid.Parse rejects.
            lucidAuthInformation.CurrentUserId = Guid.Parse(result.User?.Claims?.Single(claim => claim.Type == "sub")?.Value ?? string.Empty);
            lucidAuthInformation.CurrentUserEmail = result.User?.Claims?.Single(claim => claim.Type == "email")?.Value ?? string.Empty;
            lucidAuthInformation.LucidContext.Tokens.AccessToken = result.AccessToken;
            lucidAuthInformation.LucidContext.Tokens.RefreshToken = result.RefreshToken;

            // Dropping the old entry before adding the new one keeps one entry per email.
            LucidAuthenticationInformations.Remove(a => a.CurrentUserEmail == lucidAuthInformation.CurrentUserEmail);
            LucidAuthenticationInformations.Add(lucidAuthInformation);

            return (result, lucidAuthInformation, null);
        }

        public static (string authority, string lucidClientId, string redirectUri) GetLoginParameters(string host, bool isStaging = false)
        {
            // Staging is chosen only when the machine name contains the marker and the host
            // contains ".xyz" or "localhost" or isStaging is set. For example, host "localhost" on
            // any other machine still gets production.
            if (System.Environment.MachineName.ToUpper().Contains("DALDEVEL") && (host.ToLower().Contains(".xyz") || host.ToLower().Contains("localhost") | isStaging))
            {
                return ("https://login.vendor-staging.example", "<staging-client-id>", "https://login.vendor-staging.example/op/success");
            }
            else
            {
                return ("https://login.vendor.example", "<client-id>", "https://login.vendor.example/op/success");
            }
        }

        public static async Task<string> GetTokenEndpoint(string username)
        {
            // The username is matched against the stored email, so only addresses from a completed
            // login are found.
            var lucidAuthInformation = LucidAuthenticationInformations.FirstOrDefault(a => a.CurrentUserEmail == username);
            if (lucidAuthInformation == null)
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(lucidAuthInformation.TokenEndpoint))
            {
                var client = new HttpClient();
                var discoReq = new DiscoveryDocumentRequest();
                discoReq.Address = lucidAuthInformation.Authority;
                discoReq.Policy = new DiscoveryPolicy();

                var disco = await client.GetDiscoveryDocumentAsync(discoReq);
                // A failed discovery is not cached, so the next call tries again.
                if (disco == null || disco.IsError)
                {
                    return string.Empty;
                }
                lucidAuthInformation.TokenEndpoint = disco.TokenEndpoint;
            }

            return lucidAuthInformation.TokenEndpoint;
        }
    }
}
