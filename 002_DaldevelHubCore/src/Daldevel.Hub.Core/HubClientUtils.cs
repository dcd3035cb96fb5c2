/*
 * Moves connections between the local Connection model and hub entries. When writing, it resolves
 * existing sensitives, encrypts sensitives and passwords under fresh 32-byte per-entry keys kept
 * in the entry metadata, then serializes the connection and encrypts it with the hub key. Reading
 * removes only the hub-key layer, and ResolvePasswords or ResolveSensitives fetch per-entry keys
 * from the hub when needed. HubBusinessDataSourceService must be assigned before
 * ConvertConnectionToEntry runs. GetVault, GetVaults and GetPasswordHubUrls report failures as the
 * tuple's exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Core.Authentication;
using Daldevel.Hub.Core.Entities;
using Newtonsoft.Json;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using JsonManager = Daldevel.RemoteDesktopManager.Managers.JsonManager;
using Connection = Daldevel.RemoteDesktopManager.Business.Connection;
using SecurityRoleOverride = Daldevel.RemoteDesktopManager.SecurityRoleOverride;

namespace Daldevel.Hub.Core
{
    public static class HubClientUtils
    {
        public static HubBusinessDataSourceService HubBusinessDataSourceService { get; set; }

        /// <summary>
        /// Changes the passed connection: it resets its RepositoryID, role override and
        /// permissions, and leaves its sensitives and passwords encrypted afterwards. When
        /// excludeSensitivesOrPasswords is true, no per-entry keys are made and the metadata
        /// carries none.
        /// </summary>
        public static Entry ConvertConnectionToEntry(HubClient hubClient, Connection connection, string vaultId, byte[] hubKey, bool excludeSensitivesOrPasswords = false)
        {
            HubBusinessDataSourceService.RepositoryID = vaultId;

            connection.RepositoryID = vaultId;
            connection.Security.RoleOverride = SecurityRoleOverride.Default;
            connection.Security.Permissions = new Daldevel.RemoteDesktopManager.Business.ConnectionPermission[] {};

            var entry = new Entry
            {
                Id = connection.ID,
                Metadata = new EntryMetadata
                {
                    Name = connection.Name,
                    Description = connection.Description
                }
            };

            if (!excludeSensitivesOrPasswords)
            {
                // Existing encrypted sensitives are first decrypted with the key held by the hub,
                // so the new key encrypts plain values. This needs connection.RepositoryID, set
                // above, and an existing hub entry for connection.ID.
                ResolveSensitives(hubClient, connection);

                // Encrypt connection sensitive
                var sensitiveKey = Cryptography.Managed.GenerateKey(32);
                connection.EncryptSensitives(sensitiveKey);

                // Set entry sensitive key
                entry.Metadata.SensitiveKey = Convert.ToBase64String(sensitiveKey);

                // Encrypt connection password
                var passwordKey = Cryptography.Managed.GenerateKey(32);
                connection.EncryptPasswords(passwordKey);

                // Set entry password key
                entry.Metadata.PasswordKey = Convert.ToBase64String(passwordKey);
            }

            // Serialize connection
            var connectionString = JsonManager.SaveObjectToString(connection);

            // Encrypt connection data
            entry.Data = Cryptography.Managed.EncryptWithKeyAsBase64String(connectionString, hubKey);

            return entry;
        }

        /// <summary>
        /// Only the hub-key layer is removed, so passwords and sensitives stay under their
        /// per-entry keys. RepositoryID and ID come from the caller and the entry instead of the
        /// stored JSON.
        /// </summary>
        public static Connection ConvertEntryToConnection(Entry entry, Guid repositoryID, byte[] hubKey)
        {
            // Decrypt connection data & deserialize connection
            var connection = JsonManager.LoadObjectFromString<Connection>(Cryptography.Managed.DecryptWithKeyAsUtf8String(entry.Data, hubKey));

            // Overwrite data returned by Hub
            connection.RepositoryID = repositoryID.ToString();
            connection.ID = entry.Id;

            return connection;
        }

        public static Connection GetConnectionFromHubVault(HubClient hubClient, byte[] hubKey, Guid repositoryID, Guid connectionID)
        {
            var entry = hubClient.GetEntry(repositoryID, connectionID);

            var connection = ConvertEntryToConnection(entry, repositoryID, hubKey);

            try
            {
                // ForceResolveSensitives is static on Connection. It is set only while passwords
                // are resolved, and the finally block resets it even if the hub call throws.
                Connection.ForceResolveSensitives = true;
                ResolvePasswords(hubClient, connection);
            }
            finally
            {
                Connection.ForceResolveSensitives = false;
            }

            return connection;
        }

        public static List<Connection> GetConnectionsFromHubVault(HubClient hubClient, byte[] hubKey, Guid repositoryID)
        {
            // Unlike GetConnectionFromHubVault, no per-entry keys are fetched here, so each
            // connection keeps its passwords and sensitives encrypted.
            var entries = hubClient.GetEntries(repositoryID);

            var connections = new List<Connection>();
            foreach (var entry in entries)
            {
                var connection = ConvertEntryToConnection(entry, repositoryID, hubKey);

                connections.Add(connection);
            }

            return connections;
        }

        public static Group[] GetGroups(HubClient hubClient)
        {
            var groups = hubClient.GetGroups();
            return groups?.ToArray();
        }

        public static async Task<(UserService[] userServices, Exception exception)> GetPasswordHubUrls(string cloudUrl, string username, string accessToken = null)
        {
            try
            {
                if (accessToken == null)
                {
                    // With no token passed, the stored access token for username is used; an
                    // unknown user or a missing token returns two nulls with no exception.
                    accessToken = LucidAuthenticationManager.LucidAuthenticationInformations?.FirstOrDefault(a => a.CurrentUserEmail == username)?.LucidContext.Tokens.AccessToken;
                    
                    if (accessToken == null)
                    {
                        return (null, null);
                    }
                }

                var apiDelegate = new HttpClientHandler
                {
                    AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate,
                };

                var httpClient = new HttpClient(apiDelegate)
                {
                    BaseAddress = new Uri(cloudUrl.EndsWith("xyz") ? "https://cloud-staging.fabrikam.example/api/" : "https://cloud.fabrikam.example/api/")
                };

                var loginJwt = new HttpRequestMessage(HttpMethod.Post, "login/jwt");
                loginJwt.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var loginJwtResponse = await httpClient.SendAsync(loginJwt);
                // The token ID comes back quoted. Trimming the quotes gives the value sent in the
                // tokenId header on the user-services call.
                var tokenID = (await loginJwtResponse.Content.ReadAsStringAsync()).Trim('"');
                httpClient.DefaultRequestHeaders.Add("tokenId", tokenID);

                string content;
                using (var reader = new StreamReader(await httpClient.GetStreamAsync("user-services")))
                {
                    content = reader.ReadToEnd();
                }
                var urls = JsonConvert.DeserializeObject<InfoMultipleDataEntity<UserService>>(content).Data;
                return (urls, null);
            }
            catch (Exception ex)
            {
                return (null, ex);
            }
        }

        /// <summary>
        /// Returns null when the user has no direct permission on the vault, even if a group could
        /// grant one. Otherwise the user's entry is merged with that of each group listing the user
        /// that has its own permission on the vault.
        /// </summary>
        public static VaultPermission GetUserVaultPermission(string userID, Group[] groups, Vault vault)
        {
            if (!vault.VaultPermissions.Users.ContainsKey(userID))
            {
                return null;
            }

            var vaultPermission = vault.VaultPermissions.Users[userID];

            foreach (var group in groups)
            {
                // userID must be a GUID string, since it is parsed here, and group permissions are
                // looked up by group.Id.ToString().
                if (group.UserIds.Contains(new Guid(userID)))
                {
                    if (vault.VaultPermissions.Groups.ContainsKey(group.Id.ToString()))
                    {
                        vaultPermission.Merge(vault.VaultPermissions.Groups[group.Id.ToString()]);
                    }
                }
            }

            return vaultPermission;
        }

        public static (Vault vault, Exception exception) GetVault(HubClient hubClient, Guid vaultID)
        {
            // A null client gives (null, null), which has the same shape as a result with no vault
            // and no error.
            if (hubClient == null)
            {
                return (null, null);
            }

            try
            {
                var vault = hubClient.GetVault(vaultID);
                return (vault, null);
            }
            catch (Exception ex)
            {
                return (null, ex);
            }
        }

        public static (Vault[] vaults, Exception exception) GetVaults(HubClient hubClient)
        {
            if (hubClient == null)
            {
                return (null, null);
            }
            
            try
            {
                var hubUser = hubClient.GetCurrentUser();
                var vaults = hubClient.GetVaults();
                
                if (hubUser != null)
                {
                    // Shared vaults are kept only in Normal state, and a private vault is kept
                    // only if it is the current user's own. For example, another user's private
                    // vault is dropped, and with no current user no private vault is returned.
                    return (vaults.Where(v => (v.Type == VaultType.Shared && v.State == VaultState.Normal) || (v.Type == VaultType.Private && v.Id == hubUser.VaultId)).ToArray(), null);
                }

                return (vaults.Where(v => v.Type == VaultType.Shared && v.State == VaultState.Normal).ToArray(), null);
            }
            catch (Exception ex)
            {
                return (null, ex);
            }
        }

        public static void ResolvePasswords(HubClient hubClient, Connection connection)
        {
            if (!connection.IsAnyPasswordEncrypted())
            {
                return;
            }

            // RepositoryID must hold the vault's GUID, or Guid.Parse throws.
            var vaultID = Guid.Parse(connection.RepositoryID);

            var passwordKey = Convert.FromBase64String(hubClient.GetEntryPasswordKey(vaultID, connection.ID).PasswordKey);

            connection.DecryptPasswords(passwordKey);
        }

        public static void ResolveSensitives(HubClient hubClient, Connection connection)
        {
            if (!connection.IsAnySensitiveEncrypted())
            {
                return;
            }

            var vaultID = Guid.Parse(connection.RepositoryID);

            var sensitiveKey = Convert.FromBase64String(hubClient.GetEntrySensitiveKey(vaultID, connection.ID).SensitiveKey);
            
            connection.DecryptSensitives(sensitiveKey);
        } 
    }
}
