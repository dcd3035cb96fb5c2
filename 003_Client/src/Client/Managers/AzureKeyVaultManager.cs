using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Azure.KeyVault;
using Microsoft.Azure.KeyVault.Models;
using Microsoft.Rest.Azure;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Azure Key Vault access for the key vault credential entries: a client signed in with an application's id and
    /// secret (client credentials grant at the vault's Azure AD authority), and the vault's secrets page by page.
    /// </summary>
    public static class AzureKeyVaultManager
    {
        public static KeyVaultClient InitializeClient(string clientID, string clientSecret)
        {
            if (string.IsNullOrEmpty(clientID) || string.IsNullOrEmpty(clientSecret))
            {
                throw new ArgumentException("The application id and secret of the key vault are required.");
            }

            return new KeyVaultClient((authority, resource, scope) => AcquireTokenAsync(authority, resource, clientID, clientSecret));
        }

        /// <summary>The first page of the vault's secrets, or the error that prevented reading it.</summary>
        public static async Task<Tuple<IPage<SecretItem>, string>> RetrieveFirstPageSecrets(string vaultUrl, KeyVaultClient client)
        {
            try
            {
                return Tuple.Create(await client.GetSecretsAsync(vaultUrl).ConfigureAwait(false), string.Empty);
            }
            catch (Exception ex)
            {
                return Tuple.Create<IPage<SecretItem>, string>(null, ex.Message);
            }
        }

        /// <summary>The page of secrets at the next-page link of the previous one, or the error that prevented reading it.</summary>
        public static async Task<Tuple<IPage<SecretItem>, string>> RetrieveNextPageSecrets(string nextPageLink, KeyVaultClient client)
        {
            try
            {
                return Tuple.Create(await client.GetSecretsNextAsync(nextPageLink).ConfigureAwait(false), string.Empty);
            }
            catch (Exception ex)
            {
                return Tuple.Create<IPage<SecretItem>, string>(null, ex.Message);
            }
        }

        private static async Task<string> AcquireTokenAsync(string authority, string resource, string clientID, string clientSecret)
        {
            var form = new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", clientID },
                { "client_secret", clientSecret },
                { "resource", resource },
            };

            using (var http = new HttpClient())
            using (HttpResponseMessage response = await http.PostAsync(authority.TrimEnd('/') + "/oauth2/token", new FormUrlEncodedContent(form)).ConfigureAwait(false))
            {
                JObject json = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (!response.IsSuccessStatusCode)
                {
                    throw new InvalidOperationException((string)json["error_description"] ?? response.ReasonPhrase);
                }

                return (string)json["access_token"];
            }
        }
    }
}
