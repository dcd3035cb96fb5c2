using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class DaldevelHubCredentialManager
    {
        /// <summary>
        /// A list of tuples: (hub key, host, username, client)
        /// </summary>
        public static List<(byte[] hubKey, string host, string username, HubClient client)> HubClients { get; set; } = new List<(byte[] hubKey, string host, string username, HubClient client)>();

        /// <summary>
        /// Connects to the host, and creates and registers a HubClient if the authenticated user is able to access this datasource
        /// </summary>
        /// <param name="username">For hub, username is likely to be an email address</param>
        /// <returns>Success, and the actual username of the authenticated user</returns>
        public static (bool success, string username) Connect(HubCredentialWebAuthentication webAuthentication, string host, string username, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
            // Every request from this HttpClient passes through the handler built from
            // webAuthentication.
            var httpClient = new HttpClient(new HubClientCredentialDelegate(webAuthentication));
            var client = new HubClient(host, httpClient);

            var healthz = client.GetHealthz().Version;
            Version version = new Version(healthz);

            // Only servers reporting a major version of 2020 or higher are accepted: "2019.3.1" is
            // rejected and "2020.1" proceeds.
            if (version.Major < 2020)
            {
                UIManager.ShowMessage(MsgResources.DataSourceNotSupported);
                return (false, null);
            }

            AuthenticationResult authResult;

            try
            {
                authResult = client.PreLogin();
            }
            catch (ApiException e)
            {
                UIManager.ShowErrorMessage("Unknown error: " + e.Message);
                return (false, null);
            }

            // Access needs an authenticated, enabled user and an encrypted hub key in the
            // pre-login result.
            if (authResult?.AuthenticatedUser == null || authResult.EncryptedHubKey == null || !authResult.AuthenticatedUser.IsEnabled)
            {
                UIManager.ShowMessage(MsgResources.AccessDenied);
                return (false, null);
            }

            byte[] hubKey;
            try
            {
                // Decryption runs in two stages: privateKeyBytes decrypts the base64url private
                // key into RSA key bytes, which then decrypt the base64 hub key. Any failure here
                // is reported as an invalid invitation state.
                var rsaPrivateKeyBytes = Cryptography.Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64Url(privateKeyBase64Url), privateKeyBytes);
                hubKey = Cryptography.Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64(authResult.EncryptedHubKey), rsaPrivateKeyBytes);
            }
            catch (Exception)
            {
                UIManager.ShowMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
                return (false, null);
            }

            if (hubKey == null)
            {
                UIManager.ShowMessage(MsgResources.UnknownError);
                return (false, null);
            }

            //Identity is validated by the response from loginResponse 
            var loginResp = client.Login();
            // Only a successful login registers the client. Repeated successful calls for the same
            // host and user add further entries, and lookups use the first match.
            if (loginResp.StatusCode == 200)
            {
                HubClients.Add((hubKey, host, username, client));
            }

            // The returned name is the username argument as passed in.
            return (loginResp.StatusCode == 200, username);
        }

        public static Connection GetConnection(string host, string username, Guid repositoryID, Guid connectionID)
        {
            var authInfo = GetHubAuthInformation(host, username);
            if (authInfo.client == null)
            {
                return null;
            }

            // The hub key stored by Connect is passed along with the client for this lookup.
            return HubClientUtils.GetConnectionFromHubVault(authInfo.client, authInfo.hubKey, repositoryID, connectionID);
        }

        public static List<Connection> GetConnections(string host, string username, Guid repositoryID)
        {
            var authInfo = GetHubAuthInformation(host, username);
            if (authInfo.client == null)
            {
                return null;
            }

            return HubClientUtils.GetConnectionsFromHubVault(authInfo.client, authInfo.hubKey, repositoryID);
        }

        public static (byte[] hubKey, string host, string username, HubClient client) GetHubAuthInformation(string host, string username)
        {
            // Trim "http://" and "https://"
            host = StringUtils.TrimStart(StringUtils.TrimStart(host, "http://"), "https://");

            return HubClients.FirstOrDefault(h => StringUtils.TrimStart(StringUtils.TrimStart(h.host, "http://"), "https://") == host && h.username == username);
        }

        public static HubClient GetHubClient(string host, string username)
        {
            // Trim "http://" and "https://"
            host = StringUtils.TrimStart(StringUtils.TrimStart(host, "http://"), "https://");

            // With no match FirstOrDefault yields the default tuple, so this returns a null client
            // instead of throwing.
            return HubClients.FirstOrDefault(h => StringUtils.TrimStart(StringUtils.TrimStart(h.host, "http://"), "https://") == host && h.username == username).client;
        }

        public static Vault GetVault(string host, string username, Guid vaultID)
        {
            var client = GetHubClient(host, username);
            if (client == null)
            {
                return null;
            }

            var result = HubClientUtils.GetVault(client, vaultID);
            // The error is logged and shown, yet the vault value is still returned to the caller.
            if (result.Item2 != null)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(result.Item2);
                Kernel.UIService.ShowErrorMessage(result.Item2.Message);
            }

            return result.Item1;
        }

        public static Vault[] GetVaults(string host, string username)
        {
            var client = GetHubClient(host, username);
            if (client == null)
            {
                return null;
            }

            var result = HubClientUtils.GetVaults(client);
            // Unlike GetVault, an error here discards the result and returns null.
            if (result.Item2 != null)
            {
                LogManager.LogSilentErrorWithoutErrorHandling(result.Item2);
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.AnErrorOccuredX, result.Item2.Message));
                return null;
            }

            return result.Item1;
        }

        private static void OnHandleException(object sender, Exception e)
        {
            // Logs the exception without showing any message to the user.
            LogManager.LogSilentErrorWithoutErrorHandling(e);
        }
    }
}
