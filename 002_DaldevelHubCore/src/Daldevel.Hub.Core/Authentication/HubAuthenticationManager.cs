/*
 * Connects a user already registered in LucidAuthenticationManager to a hub. ConnectToHub finds
 * that user's stored key material, builds a HubClient through InitHubClient, checks the server
 * version and runs the pre-login call. It then unwraps the hub key in two asymmetric steps and
 * logs in, and it reports most failing stages as a HubAuthenticationResponse with isSuccess false.
 * InitHubClient stores the callback in the shared static OnHandleException, which
 * HubClientDelegate reads.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core.Entities;
using Daldevel.Hub.Core.Delegate;

namespace Daldevel.Hub.Core.Authentication
{
    public static class HubAuthenticationManager
    {
        /// <summary>
        /// Process-wide, and overwritten on every InitHubClient call; passing no handler sets it to
        /// null, so nothing is reported.
        /// </summary>
        public static EventHandler<Exception> OnHandleException { get; private set; }

        public static async Task<HubAuthenticationResponse> ConnectToHub(string host, string username, EventHandler<Exception> onHandleException = null)
        {
            // The lookup uses exact string equality on the email, and a null collection or an
            // unknown user both give the same failure.
            var lucidAuthInformation = LucidAuthenticationManager.LucidAuthenticationInformations?.FirstOrDefault(a => a.CurrentUserEmail == username);
            if (lucidAuthInformation == null)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Could not find lucid authentication",
                    isSuccess = false
                };
            }

            var hubClient = InitHubClient(host, username, onHandleException);
            var version = new Version(hubClient.GetHealthz().Version);
            if (version.Major < 2020)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Your Fabrikam Password Hub version is outdated. Please use the Fabrikam Hub Migrator to upgrade your Hub.",
                    isSuccess = false
                };
            }
            AuthenticationResult preloginResult;
            try
            {
                preloginResult = await hubClient.PreLoginAsync();
            }
            catch (Exception ex)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Unknown error: " + ex.Message,
                    isSuccess = false
                };
            }

            // A missing result, a missing user, a missing encrypted hub key and a disabled user
            // all give the same access-denied response.
            if (preloginResult?.AuthenticatedUser == null ||
                preloginResult.EncryptedHubKey == null ||
                !preloginResult.AuthenticatedUser.IsEnabled)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Access denied",
                    isSuccess = false
                };
            }

            byte[] hubKey;
            try
            {
                // The user's private key is stored encrypted in base64url under the locally held
                // key pair. It is decrypted first and then used to decrypt the hub key, which
                // arrives as standard base64.
                var userPrivateKey = Cryptography.Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64Url(lucidAuthInformation.EncryptedUserPrivateKey), lucidAuthInformation.KeyPair.PrivateKey);
                var encryptedHubKey = Cryptography.Utils.DecodeFromBase64(preloginResult.EncryptedHubKey);
                hubKey = Cryptography.Managed.DecryptAsymmetric(encryptedHubKey, userPrivateKey);
            }
            catch (Exception)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Please contact your administrator to request an invitation.",
                    isSuccess = false
                };
            }
            

            if (hubKey == null)
            {
                return new HubAuthenticationResponse
                {
                    ErrorMessage = "Unknown error",
                    isSuccess = false
                };
            }

            var loginResult = await hubClient.LoginAsync();
            // Only status 200 counts. Other codes still return the client and hub key, but with
            // isSuccess false.
            var isSuccess = loginResult.StatusCode == 200;

            return new HubAuthenticationResponse
            {
                HubClient = hubClient,
                HubKey = hubKey,
                isSuccess = isSuccess,
                ErrorMessage = isSuccess ? string.Empty : "Unknown error"
            };
        }

        public static HubClient InitHubClient(string host, string username, EventHandler<Exception> onHandleException = null)
        {
            // The delegate adds this user's bearer token and retries once after a refresh on 401;
            // the 30-minute timeout applies to each request.
            var httpClient = new HttpClient(new HubClientDelegate(username))
            {
                Timeout = TimeSpan.FromMinutes(30)
            };

            var hubClient = new HubClient(host, httpClient);

            OnHandleException = onHandleException;

            return hubClient;
        }
    }
}
