/*
 * Connects the application's connection model to a remote vault service through HubClient. It
 * keeps one client, one decrypted company key and one cached user per data source ID in static
 * dictionaries. Connect fills the client and key dictionaries, and the other public methods look
 * them up by data source ID, so Connect must succeed first; Disconnect empties all three. Writes
 * serialize an object to JSON and encrypt it with the company key, often after passwords,
 * sensitive fields or file data are encrypted with fresh 32-byte keys. Reads reverse this,
 * fetching the per-entry keys from the server on demand, and server users, vaults and permissions
 * are mapped into local entity types.
 */
using Daldevel.Cryptography;
using Daldevel.Hub.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelHubDataSourceManager
    {
        /// <summary>
        /// Company key per data source, decrypted during Connect. It encrypts and decrypts entry
        /// data, attachment items, attachment data keys and handbook pages. A missing key makes
        /// GetCompanyKey return null rather than throw.
        /// </summary>
        private static readonly Dictionary<Guid, byte[]> companyKeys = new Dictionary<Guid, byte[]>();
        /// <summary>
        /// Clients per data source; an entry here is what GetClient treats as being connected. Set
        /// only by Connect and removed only by Disconnect.
        /// </summary>
        private static readonly Dictionary<Guid, HubClient> hubClients = new Dictionary<Guid, HubClient>();
        /// <summary>
        /// Current user per data source, filled lazily by GetCurrentUserFromCache on first use and
        /// dropped by Disconnect, so a reconnect fetches the user again.
        /// </summary>
        private static readonly Dictionary<Guid, AuthenticatedUser> usersCache = new Dictionary<Guid, AuthenticatedUser>();

        /// <summary>
        /// True when ConnectionManager's active data source is a HubConnectionDataSource; it does
        /// not check whether that source has a registered client.
        /// </summary>
        public static bool IsCurrentDataSource => ConnectionManager.DataSource is HubConnectionDataSource;

        public static void AddRecentlyUsed(Guid dataSourceID, Guid repositoryID, Guid userID, Connection connection)
        {
            // The entry is built with sensitive fields and passwords excluded, so no new keys are
            // generated and no key requests are made; the connection is still encrypted whole with
            // the company key. ConvertConnectionToEntry also rewrites the passed connection's
            // RepositoryID and clears its security overrides.
            var entry = ConvertConnectionToEntry(dataSourceID, repositoryID, connection, true);

            var recentEntry = new RecentEntry
            {
                EntryId = connection.ID,
                VaultId = repositoryID,
                Entry = entry,
                Date = DateTime.Now
            };

            // The date is local time from DateTime.Now; GetRecentlyUsed sorts the stored recent
            // entries by this date.
            GetClient(dataSourceID).PutUserRecentEntries(userID, recentEntry);
        }

        /// <summary>
        /// Deletes all connection history while keeping the last version
        /// </summary>
        public static bool ClearConnectionHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var response = GetClient(dataSourceID).DeleteEntryHistory(repositoryID, connectionID);
            // Only HTTP status 200 counts as success; other statuses return false, while
            // exceptions thrown by the client propagate.
            return response.StatusCode == 200;
        }

        public static void ClearRecentlyUsed(Guid dataSourceID, Guid userID)
        {
            GetClient(dataSourceID).DeleteUserRecentEntries(userID);
        }

        public static bool Connect(HubConnectionDataSource dataSource, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
            // Every request of this client goes through the handler built from WebAuthentication,
            // including the health check below, which runs before any login.
            var httpClient = new HttpClient(new HubClientDelegate(dataSource.WebAuthentication));
            var hubClient = new HubClient(dataSource.HubHost, httpClient);

            // System.Version takes Major from the first component: "2019.3.1" gives 2019 and is
            // rejected, "2020.1.0" gives 2020 and passes. A string Version cannot parse makes this
            // constructor throw.
            var currentApiVersion = new Version(hubClient.GetHealthz().Version);

            if (currentApiVersion.Major < 2020)
            {
                UIManager.ShowMessage(MsgResources.DataSourceNotSupported);
                return false;
            }

            AuthenticationResult preLoginResponse;
            try
            {
                // Pre-login failures arrive as ApiException; HandlePreLoginException turns the
                // status code into a message and Connect returns false without storing a client or
                // key.
                preLoginResponse = hubClient.PreLogin();
            }
            catch (ApiException apiException)
            {
                HandlePreLoginException(apiException);
                return false;
            }

            // Access is refused when there is no response, no user, no encrypted company key, or
            // the user is disabled.
            if (preLoginResponse?.AuthenticatedUser == null ||
                preLoginResponse.EncryptedHubKey == null ||
                !preLoginResponse.AuthenticatedUser.IsEnabled)
            {
                UIManager.ShowMessage(MsgResources.AccessDenied);
                return false;
            }

            byte[] companyKey;
            try
            {
                // Two-stage unwrap: the base64url value is decrypted with privateKeyBytes to give
                // privateKeySlice, which then decrypts the base64 EncryptedHubKey from the
                // pre-login response into the company key. Any exception while decoding or
                // decrypting is reported as an invalid invitation.
                var privateKeySlice2 = Cryptography.Utils.DecodeFromBase64Url(privateKeyBase64Url);
                var privateKeySlice = Managed.DecryptAsymmetric(privateKeySlice2, privateKeyBytes);
                companyKey = Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64(preLoginResponse.EncryptedHubKey), privateKeySlice);
            }
            catch (Exception)
            {
                UIManager.ShowMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
                return false;
            }

            if (companyKey == null)
            {
                UIManager.ShowMessage(MsgResources.UnknownError);
                return false;
            }

            // Key and client are registered before Login and stay registered whatever Login
            // returns, until Disconnect removes them.
            SetCompanyKey(dataSource.ID, companyKey);
            SetClient(dataSource.ID, hubClient);
            

            // The result depends only on the Login status being 200.
            var loginResponse = hubClient.Login();
            return loginResponse.StatusCode == 200;
        }

        /// <summary>
        /// Creates a handbook page
        /// </summary>
        public static void CreateHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, ConnectionHandbookPage handbook)
        {
            // Pages are written with a PUT keyed by the page ID, so creating and updating share
            // one call.
            UpdateHandbookPage(dataSourceID, repositoryID, connectionID, handbook);
        }

        public static void DeleteAttachment(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid attachmentID)
        {
            GetClient(dataSourceID).DeleteAttachment(repositoryID, connectionID, attachmentID);
        }

        public static bool DeleteConnection(Guid dataSourceId, Guid repositoryId, Guid connectionId)
        {
            // Always returns true; a failed deletion can only surface as an exception from the
            // client.
            GetClient(dataSourceId).DeleteEntry(repositoryId, connectionId);
            return true;
        }

        /// <summary>
        /// Delete a handbook page and all its history.
        /// </summary>
        public static void DeleteHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID)
        {
            GetClient(dataSourceID).DeleteHandbookPage(repositoryID, connectionID, handbookPageID);
        }

        public static void DeleteHandbookPageHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID, int version)
        {
            GetClient(dataSourceID).DeleteHandbookPageHistory(repositoryID, connectionID, handbookPageID, version);
        }

        public static bool DeleteTemplate(Guid dataSourceId, Guid templateId)
        {
            var client = GetClient(dataSourceId);

            // Only ApiException becomes false, including the 401 GetClient throws when not
            // connected; other exceptions propagate.
            try
            {
                client.DeleteEntryTemplate(templateId);
                return true;
            }
            catch (ApiException)
            {
                return false;
            }
        }

        public static void Disconnect(Guid dataSourceID)
        {
            // Removes client, key and cached user for this source; any later call for it gets the
            // 401 ApiException from GetClient. Removing an ID that is not present does nothing.
            RemoveClient(dataSourceID);
            RemoveCompanyKey(dataSourceID);
            usersCache.Remove(dataSourceID);
        }

        public static RepositoryEntity[] GetActiveSharedVaults(Guid dataSourceID)
        {
            // Keeps only standard vaults that are active, in the order the server returns them;
            // the raw Vault object is kept in Tag.
            return GetClient(dataSourceID).GetVaults()
                .Where(v => v.Type == VaultType.Standard)
                .Where(v => v.State == VaultState.Active)
                .Select(vault =>
                {
                    return new RepositoryEntity
                    {
                        ID = vault.Id,
                        Description = vault.Description,
                        Name = vault.Name,
                        Tag = vault
                    };
                })
                .ToArray();
        }

        public static byte[] GetAttachmentContent(Guid dataSourceId, Guid repositoryId, Guid connectionId, Guid attachmentId)
        {
            var fileResponse = GetClient(dataSourceId).GetAttachmentFile(repositoryId, connectionId, attachmentId);
            // The per-file key travels in the data-key response header, encrypted with the company
            // key. Its first value is decrypted to recover the key that SaveAttachment generated.
            var key = Managed.DecryptWithKey((fileResponse.Headers.ContainsKey("data-key")) ? fileResponse.Headers["data-key"].First() : string.Empty, GetCompanyKey(dataSourceId));

            using (var memoryStream = new MemoryStream())
            {
                // The whole response stream is buffered in memory before decryption, so memory use
                // grows with the file size.
                fileResponse.Stream.CopyTo(memoryStream);
                return Managed.DecryptWithKey(memoryStream.ToArray(), key);
            }
        }

        public static IEnumerable<AttachmentItem> GetAttachments(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            // Each attachment's Data is a company-key-encrypted JSON AttachmentItem. Both Selects
            // run lazily when the result is enumerated, and GetCompanyKey is read at that moment,
            // returning null if the source was disconnected in between.
            return GetClient(dataSourceID).GetAttachments(repositoryID, connectionID)
                .Select(attachment =>
                {
                    return Managed.DecryptWithKeyAsUtf8String(attachment.Data, GetCompanyKey(dataSourceID));
                })
                .Select(JsonManager.LoadObjectFromString<AttachmentItem>);
        }

        public static AuthenticatedUser GetAuthenticatedUser(Guid dataSourceID)
        {
            // Served from usersCache after the first call for a data source.
            return GetCurrentUserFromCache(dataSourceID);
        }

        public static ConnectionHistoryEntity[] GetConnectionHistories(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var client = GetClient(dataSourceID);
            // The user list is fetched once and searched for each version's modifier, instead of
            // one request per version.
            var allUsers = client.GetUsersHistory();
            var previousEntries = client.GetEntryHistory(repositoryID, connectionID);

            // Each version is decrypted with the company key like a current entry, then mapped. A
            // version whose modifier is missing from the user list makes First throw
            // InvalidOperationException.
            return previousEntries.Select(previousEntry =>
            {
                var connection = ConvertEntryToConnection(dataSourceID, repositoryID, previousEntry);
                return ConvertConnectionToConnectionHistoryEntity(previousEntry, connection, allUsers);
            }).ToArray();
        }

        public static ConnectionHistoryEntity GetConnectionHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID, int version)
        {
            var client = GetClient(dataSourceID);
            var allUsers = client.GetUsersHistory();
            // Same mapping as GetConnectionHistories, for a single version number.
            var previousEntry = client.GetEntryHistoryVersion(repositoryID, connectionID, version);
            var connection = ConvertEntryToConnection(dataSourceID, repositoryID, previousEntry);
            return ConvertConnectionToConnectionHistoryEntity(previousEntry, connection, allUsers);
        }

        public static ConnectionLogEntity[] GetConnectionLogs(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var client = GetClient(dataSourceID);
            var allUsers = client.GetUsersHistory();
            var logs = client.GetEntryLogs(repositoryID, connectionID);

            // Each log's user ID is looked up in the single user list fetched above.
            return logs.Select(log =>
               {
                   return ConvertLogToConnectionLogEntity(log, repositoryID, connectionID, allUsers);
               })
               .ToArray();
        }

        public static PasswordHistory[] GetConnectionPasswordHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            var client = GetClient(dataSourceID);
            var users = client.GetUsersHistory();
            var histories = client.GetEntryHistory(repositoryID, connectionID);

            // One PasswordHistory per stored version, keyed by the version number as a string and
            // marked unrevealed. The password comes from ConnectionManager.ExtractPassword on that
            // decrypted version.
            return histories.Select(history =>
              {
                  var connection = ConvertEntryToConnection(dataSourceID, repositoryID, history);
                  return new PasswordHistory
                  {
                      IsRevealed = false,
                      ItemID = history.Metadata.Version.ToString(),
                      LoggedModifiedBy = users.First(u => u.Id.Equals(history.Audit.ModifiedBy)).Name,
                      ModifiedDateTime = history.Audit.ModifiedDate.ToLocalTime(),
                      Password = ConnectionManager.ExtractPassword(connection, true)
                  };
              })
              .ToArray();
        }

        public static Connection[] GetConnections(Guid dataSourceID, Guid repositoryID)
        {
            var client = GetClient(dataSourceID);
            // User, groups and vault are fetched first because the permissions derived from them
            // are applied to every entry below.
            var currentUser = GetAuthenticatedUser(dataSourceID);
            var groups = GetGroups(dataSourceID);
            var vaultPermissions = GetVaultPermissions(GetVault(dataSourceID, repositoryID), currentUser, groups);
            var entries = client.GetEntries(repositoryID);
            var entryTemplates = client.GetEntryTemplates();

            var connections = new List<Connection>();

            foreach (var entry in entries)
            {
                // Entries get the current user's permissions and PreparePasswords; the templates
                // in the next loop are added without either.
                var connection = ConvertEntryToConnection(dataSourceID, repositoryID, entry);
                ApplyPermissionsToConnection(connection, currentUser, vaultPermissions);
                connection.PreparePasswords();
                connections.Add(connection);
            }

            foreach (var entry in entryTemplates)
            {
                var connection = ConvertEntryToConnection(dataSourceID, repositoryID, entry);
                connections.Add(connection);
            }

            // When no Root connection exists, one is created with DataVersion set to the number of
            // migration actions, for example 5 when Actions holds five. It is saved only when the
            // user may add entries; otherwise it exists only in this result and is created again
            // on the next call.
            var hasRoot = connections.Exists(c => c.ConnectionType == ConnectionType.Root);

            if (!hasRoot)
            {
                var root = Connection.CreateRoot();
                root.Root.DataVersion = MigrationConnectionService.Actions.Length;
                ApplyPermissionsToConnection(root, currentUser, vaultPermissions);
                connections.Add(root);

                if (vaultPermissions.AddEntries)
                    SaveConnection(dataSourceID, repositoryID, root);
            }

            return connections.ToArray();
        }

        public static UserEntity GetCurrentUser(Guid dataSourceID)
        {
            return ConvertUserToUserEntity(GetCurrentUserFromCache(dataSourceID));
        }

        public static RepositoryEntity GetDefaultRepository(Guid dataSourceID)
        {
            var activeVaults = GetActiveSharedVaults(dataSourceID);

            // First active shared vault in server order, or null when there is none.
            return activeVaults != null && activeVaults.Length != 0 ? activeVaults[0] : null;
        }

        public static IEnumerable<Group> GetGroups(Guid dataSourceID)
        {
            return GetClient(dataSourceID).GetGroups();
        }

        public static ConnectionHandbookPageHistory[] GetHandbookPageHistories(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid handbookPageID)
        {
            var client = GetClient(dataSourceID);
            var users = client.GetUsersHistory();
            var histories = client.GetHandbookPageHistories(repositoryID, connectionID, handbookPageID);

            // Version 1 is marked "i" and every later version "u". Unlike the entry histories, the
            // modifier is looked up by email.
            return histories
                .Select(history => new ConnectionHandbookPageHistory
                {
                       ConnectionID = connectionID.ToString(),
                       ConnectionHandbookPageID = handbookPageID.ToString(),
                       HistoryType = history.Version == 1 ? "i" : "u",
                       IsRevertable = true,
                       ModifiedDate = history.Audit.ModifiedDate.ToLocalTime(),
                       ModifiedUsername = users.First(u => u.Id.Equals(history.Audit.ModifiedBy)).Email,
                       Name = history.Name,
                       Version = history.Version,
                       Data = Managed.DecryptWithKeyAsUtf8String(history.Data, GetCompanyKey(dataSourceID))
                })
                .Select(entryHistory => 
                {
                    // The decrypted Data first holds the whole serialized ConnectionHandbookPage;
                    // this second pass keeps only its inner Data and copies the username into the
                    // logged-username field.
                    entryHistory.ModifiedLoggedUsername = entryHistory.ModifiedUsername;
                    entryHistory.Data = JsonManager.LoadObjectFromString<ConnectionHandbookPage>(entryHistory.Data).Data;

                    return entryHistory;
                })
                .ToArray();
        }

        public static IEnumerable<ConnectionHandbookPage> GetHandbookPages(Guid dataSourceID, Guid repositoryID, Guid connectionID)
        {
            // Decryption and parsing are deferred until enumeration, as in GetAttachments.
            return GetClient(dataSourceID).GetHandbookPages(repositoryID, connectionID)
                .Select(handbookPage => Managed.DecryptWithKeyAsUtf8String(handbookPage.Data, GetCompanyKey(dataSourceID)))
                .Select(JsonManager.LoadObjectFromString<ConnectionHandbookPage>);
        }

        public static PasswordHistory[] GetPasswordListPasswordHistory(Guid dataSourceID, Guid repositoryID, Guid connectionID, string passwordListItemId)
        {
            var client = GetClient(dataSourceID);
            var users = client.GetUsersHistory();
            var histories = client.GetEntryHistory(repositoryID, connectionID);

            return histories.Select(history =>
                {
                    var connection = ConvertEntryToConnection(dataSourceID ,repositoryID, history);                    
                    // The list item is matched by ID in each version; a version lacking it yields
                    // a null Password. The value is taken as stored in that version, without
                    // resolving it.
                    var passwordListItem = connection.Credentials.PasswordList.FirstOrDefault(item => item.Id == passwordListItemId);
                    return new PasswordHistory
                    {
                        IsRevealed = false,
                        ItemID = history.Metadata.Version.ToString(),
                        LoggedModifiedBy = users.First(u => u.Id.Equals(history.Audit.ModifiedBy)).Name,
                        ModifiedDateTime = history.Audit.ModifiedDate.ToLocalTime(),
                        Password = passwordListItem?.Password
                    };
                })
              .ToArray();
        }

        public static IEnumerable<PasswordConfiguration> GetPasswordTemplates(Guid dataSourceID)
        {
            // MinPasswordLength becomes Length, missing minimum counts become 0,
            // MinSymbolCharCount fills Symbols, and Mode is always Regex. The mapping runs lazily
            // on enumeration.
            return GetClient(dataSourceID).GetPasswordTemplates().Select(template => new PasswordConfiguration
            {
                ID = template.Id.ToString(),
                Name = template.Name,
                Length = template.MinPasswordLength,
                IncludeLowerCase = template.LowercaseCharUsage,
                LowerCaseMin = template.MinLowercaseLetterCount.GetValueOrDefault(),
                IncludeUpperCase = template.UppercaseCharUsage,
                UpperCaseMin = template.MinUppercaseLetterCount.GetValueOrDefault(),
                IncludeDigits = template.DigitCharUsage,
                DigitsMin = template.MinDigitCharCount.GetValueOrDefault(),
                CustomCharacters = template.CustomChars,
                CustomCharactersMin = template.MinCustomCharCount.GetValueOrDefault(),
                ExcludeCharacters = template.ExcludedChars,
                Symbols = template.MinSymbolCharCount.GetValueOrDefault(),
                Mode = PasswordGeneratorMode.Regex,
            });
        }

        public static List<MRUConnection> GetRecentlyUsed(Guid dataSourceID, Guid userID)
        {
            var recentEntries = GetClient(dataSourceID).GetUserRecentEntries(userID).ToList();
            // Newest first: the comparer passes b before a, so an entry at 12:00 sorts ahead of
            // one at 10:00. Take then keeps the first MRUMaxItem entries, for example 10 of 25.
            recentEntries.Sort((a, b) => DateTime.Compare(b.Date.ToLocalTime(), a.Date.ToLocalTime()));

            return recentEntries
                .Take(OptionManager.Options.MRUMaxItem)
                .Select(recentEntry =>
                {
                    return ConvertRecentEntryToMRUConnection(dataSourceID, recentEntry);
                })
                .ToList();
        }

        public static SystemSettings GetSystemSettings(Guid dataSourceId)
        {
            return GetClient(dataSourceId).GetSystemSettings();
        }

        public static IEnumerable<UserEntity> GetUsers(Guid dataSourceID)
        {
            return GetClient(dataSourceID).GetUsers().Select(u => ConvertUserToUserEntity(u));
        }

        public static Vault GetVault(Guid dataSourceId, Guid currentRepositoryID)
        {
            return GetClient(dataSourceId).GetVault(currentRepositoryID);
        }

        public static string ResolvePassword(Guid dataSourceID, string password)
        {
            // A value that is not encrypted is returned exactly as passed in, not as the parsed
            // Data.
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(password);
            if (!sensitiveProperty.IsEncrypted())
                return password;

            // The key belongs to the entry the value points to through its source repository and
            // connection IDs, which may differ from the entry holding it. Both must be GUID
            // strings or Guid.Parse throws.
            var sourceRepositoryID = Guid.Parse(sensitiveProperty.SourceRepositoryId);
            var sourceConnectionId = Guid.Parse(sensitiveProperty.SourceConnectionId);

            var client = GetClient(dataSourceID);
            var passwordKey = Convert.FromBase64String(client.GetEntryPasswordKey(sourceRepositoryID, sourceConnectionId).PasswordKey);
            // When decryption yields null, the still-encrypted Data is returned instead.
            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, passwordKey) ?? sensitiveProperty.Data;
        }

        public static void ResolvePasswords(Guid dataSourceID, Connection connection)
        {
            // No key is fetched when no password is encrypted.
            if (!connection.IsAnyPasswordEncrypted())
                return;

            // RepositoryID must hold a GUID string; ConvertEntryToConnection and
            // ConvertConnectionToEntry set it.
            var repositoryId = Guid.Parse(connection.RepositoryID);

            var client = GetClient(dataSourceID);
            byte[] passwordKey = Convert.FromBase64String(client.GetEntryPasswordKey(repositoryId, connection.ID).PasswordKey);
            // The connection's own passwords use this entry's password key; passwords copied from
            // other entries are decrypted afterwards with their source entries' keys.
            connection.DecryptPasswords(passwordKey);

            DecryptForeignPasswords(dataSourceID, connection);
        }

        public static void ResolvePasswords(Guid dataSourceID, Connection connection, AttachmentItem attachmentItem)
        {
            // The password is the JSON SensitiveProperty written by SaveAttachment; its key is
            // fetched per attachment from the server.
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(attachmentItem.Password);
            if (!sensitiveProperty.IsEncrypted())
                return;

            var repositoryId = Guid.Parse(connection.RepositoryID);
            var connectionId = attachmentItem.ConnectionID;

            var client = GetClient(dataSourceID);
            var passwordKey = Convert.FromBase64String(client.GetAttachmentPasswordKey(repositoryId, connectionId, attachmentItem.ID).PasswordKey);

            // Replaces the caller's item password with the decrypted text.
            attachmentItem.Password = Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, passwordKey);
        }

        public static string ResolveSensitiveOrPassword(Guid dataSourceID, Connection connection, string value, int version)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(value);
            // Plain values return the parsed Data rather than the raw string.
            if (!sensitiveProperty.IsEncrypted())
                return sensitiveProperty.Data;

            var repositoryId = Guid.Parse(connection.RepositoryID);
            var vaultId = connection.ID;

            var client = GetClient(dataSourceID);
            // The property's Type picks the key: Sensitive uses the sensitive key, any other type
            // the password key, both for the given history version so old values decrypt with the
            // keys they were saved under.
            var passwordKey = sensitiveProperty.Type == SensitivePropertyType.Sensitive
                ? Convert.FromBase64String(client.GetEntryHistorySensitiveKey(repositoryId, vaultId, version).SensitiveKey)
                : Convert.FromBase64String(client.GetEntryHistoryPasswordKey(repositoryId, vaultId, version).PasswordKey);

            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, passwordKey);
        }

        public static string ResolveSensitiveOrPassword(Guid dataSourceID, Connection connection, string value)
        {
            var sensitiveProperty = Connection.LoadSensitivePropertyFromValue(value);
            if (!sensitiveProperty.IsEncrypted())
                return sensitiveProperty.Data;

            var repositoryId = Guid.Parse(connection.RepositoryID);
            var vaultId = connection.ID;

            var client = GetClient(dataSourceID);
            // Same key choice as the versioned overload, using the current entry's keys.
            var passwordKey = sensitiveProperty.Type == SensitivePropertyType.Sensitive
                ? Convert.FromBase64String(client.GetEntrySensitiveKey(repositoryId, vaultId).SensitiveKey)
                : Convert.FromBase64String(client.GetEntryPasswordKey(repositoryId, vaultId).PasswordKey);

            return Managed.DecryptWithKeyAsUtf8String(sensitiveProperty.Data, passwordKey);
        }

        public static void ResolveSensitives(Guid dataSourceID, Connection connection)
        {
            // Fetches the sensitive key only when at least one sensitive field is encrypted, then
            // decrypts those fields in place.
            if (!connection.IsAnySensitiveEncrypted()) return;

            var repositoryId = Guid.Parse(connection.RepositoryID);

            var client = GetClient(dataSourceID);
            var passwordKey = Convert.FromBase64String(client.GetEntrySensitiveKey(repositoryId, connection.ID).SensitiveKey);
            connection.DecryptSensitives(passwordKey);
        }

        public static void RestoreEntry(Guid dataSourceID, Guid repositoryID, Guid connectionID, int version)
        {
            GetClient(dataSourceID).RestoreEntry(repositoryID, connectionID, version);
        }

        public static void SaveAttachment(Guid dataSourceID, Guid repositoryID, Guid connectionID, Guid attachmentID, AttachmentItem attachmentItem, string fileName, byte[] data)
        {
            // Metadata starts from the item's stored size and file name. Without new data those
            // are kept, no DataKey is set and an empty byte array is uploaded.
            var attachment = new Attachment();
            attachment.Metadata = new AttachmentMetadata();
            attachment.Id = attachmentItem.ID;
            attachment.Metadata.Name = attachmentItem.Title;
            attachment.Metadata.FileSize = attachmentItem.Size;
            attachment.Metadata.Filename = attachmentItem.Filename;
            var encryptedData = new byte[0];

            if (data != null && data.Length != 0)
            {
                // New data overwrites the item's size and file name, keeping only the name part of
                // the path through Path.GetFileName, and the MIME type is derived from that name.
                attachmentItem.Size = data.Length;
                attachmentItem.Filename = Path.GetFileName(fileName);

                attachment.Metadata.FileSize = attachmentItem.Size;
                attachment.Metadata.Filename = attachmentItem.Filename;
                attachment.Metadata.MimeType = FileManager.GetMIMEType(attachmentItem.Filename);

                // A fresh 32-byte key encrypts the file, and that key, encrypted with the company
                // key, is stored base64 as DataKey; GetAttachmentContent reverses both steps.
                var dataKey = Managed.GenerateKey(32);
                var encryptedDataKey = Managed.EncryptWithKey(dataKey, GetCompanyKey(dataSourceID));
                attachment.Metadata.DataKey = Convert.ToBase64String(encryptedDataKey);

                encryptedData = Managed.EncryptWithKey(data, dataKey);
            }

            // A password already carrying a ciphertext header is left as is. Any other password
            // gets a new 32-byte key, stored base64 in PasswordKey, and is replaced by a JSON
            // SensitiveProperty of type Password, changing the caller's AttachmentItem.
            if (!Cryptography.Utils.ValidateHeaderFromBase64(attachmentItem.Password, DataType.Ciphertext))
            {
                var passwordKey = Managed.GenerateKey(32);
                attachment.Metadata.PasswordKey = Convert.ToBase64String(passwordKey);

                var encryptedPassword = Managed.EncryptWithKeyAsBase64String(attachmentItem.Password, passwordKey);
                var passwordProperty = new SensitiveProperty
                {
                    Data = encryptedPassword,
                    Type = SensitivePropertyType.Password
                };
                attachmentItem.Password = JsonManager.SaveObjectToString(passwordProperty);
            }

            // The item, including its wrapped password, is serialized and encrypted with the
            // company key; the item's own ID keys the upload.
            attachment.Data = JsonManager.SaveObjectToString(attachmentItem);
            attachment.Data = Managed.EncryptWithKeyAsBase64String(attachment.Data, GetCompanyKey(dataSourceID));

            GetClient(dataSourceID).PutAttachment(repositoryID, connectionID, attachmentItem.ID, attachment, encryptedData);
        }

        public static bool SaveConnection(Guid dataSourceID, Guid repositoryID, Connection toSave)
        {
            // New sensitive and password keys are generated on every save by
            // ConvertConnectionToEntry. Always returns true; failures surface as exceptions.
            var entry = ConvertConnectionToEntry(dataSourceID, repositoryID, toSave, false);
            GetClient(dataSourceID).PutEntry(repositoryID, toSave.ID, entry);
            return true;
        }

        public static bool SaveTemplate(Guid dataSourceID, Connection toSave)
        {
            // Templates belong to no vault, so Guid.Empty is passed as the repository and becomes
            // the connection's RepositoryID.
            var entry = ConvertConnectionToEntry(dataSourceID, Guid.Empty, toSave, false);
            // Only Audit, Data, Id and Metadata are copied; Metadata carries the freshly generated
            // sensitive and password keys.
            var entryTemplate = new EntryTemplate()
            {
                Audit = entry.Audit,
                Data = entry.Data,
                Id = entry.Id,
                Metadata = entry.Metadata
            };
            GetClient(dataSourceID).PutEntryTemplate(toSave.ID, entryTemplate);
            return true;
        }

        public static void UpdateHandbookPage(Guid dataSourceID, Guid repositoryID, Guid connectionID, ConnectionHandbookPage handbook)
        {
            var handbookPage = new HandbookPage();
            // handbook.ID must be a GUID string or Guid.Parse throws FormatException.
            handbookPage.Id = Guid.Parse(handbook.ID);
            handbookPage.Name = handbook.Name;

            // The whole page, name included, is encrypted into Data, while Name is also sent
            // unencrypted.
            handbookPage.Data = JsonManager.SaveObjectToString(handbook);
            handbookPage.Data = Managed.EncryptWithKeyAsBase64String(handbookPage.Data, GetCompanyKey(dataSourceID));

            GetClient(dataSourceID).PutHandbookPage(repositoryID, connectionID, handbookPage.Id, handbookPage);
        }

        private static void ApplyPermissionsToConnection(Connection connection, User user, VaultPermission permissions)
        {
            // Permissions are computed for the current user when loading: each right becomes an
            // Enabled or Disabled override for one role holding the user ID, mostly from a
            // VaultPermission flag, with ApiInject and the export rights fixed on and
            // EditSecuritySensitiveField off. ConvertConnectionToEntry clears them before saving.
            connection.Security.RoleOverride = SecurityRoleOverride.Enabled;

            connection.Security.Permissions = new ConnectionPermission[]
            {
                CreateAPermission(SecurityRoleRight.ApiInject, true, user.Id),
                CreateAPermission(SecurityRoleRight.CreateConnection, permissions.AddEntries, user.Id),
                CreateAPermission(SecurityRoleRight.DeleteConnection, permissions.DeleteEntries, user.Id),
                CreateAPermission(SecurityRoleRight.DeleteConnections, permissions.DeleteEntries, user.Id),
                CreateAPermission(SecurityRoleRight.EditConnectionInformation, permissions.EditEntries, user.Id),
                CreateAPermission(SecurityRoleRight.EditHistory, permissions.ManageAttachments, user.Id),
                CreateAPermission(SecurityRoleRight.EditPermissions, permissions.EditEntries, user.Id),
                CreateAPermission(SecurityRoleRight.EditPromptCredentials, permissions.ManageDocumentation, user.Id),
                CreateAPermission(SecurityRoleRight.EditReport, permissions.EditEntries, user.Id),
                CreateAPermission(SecurityRoleRight.EditSecuritySensitiveField, false, user.Id),
                CreateAPermission(SecurityRoleRight.EditUsers, permissions.EditEntries, user.Id),
                CreateAPermission(SecurityRoleRight.Execute, permissions.ExecuteEntries, user.Id),
                CreateAPermission(SecurityRoleRight.ExportAllEntries, true, user.Id),
                CreateAPermission(SecurityRoleRight.ExportCSV, true, user.Id),
                CreateAPermission(SecurityRoleRight.ExportEntireRepository, true, user.Id),
                CreateAPermission(SecurityRoleRight.RestoreRecycleBin, permissions.ViewActivityLogs, user.Id),
                CreateAPermission(SecurityRoleRight.ViewCredentials, permissions.ViewPassword, user.Id),
                CreateAPermission(SecurityRoleRight.ViewCredentialsHistory, permissions.ViewPasswordHistory, user.Id),
                CreateAPermission(SecurityRoleRight.ExportAllEntries, permissions.ExportEntries, user.Id)
            };
        }

        private static ConnectionHistoryEntity ConvertConnectionToConnectionHistoryEntity(Entry previousEntry, Connection connection, ICollection<UserHistory> users)
        {
            // ID is the entry's version number; HistoryType is "i" when the audit's created and
            // modified dates are equal, otherwise "u".
            var entry = new ConnectionHistoryEntity
            {
                ID = previousEntry.Metadata.Version,
                ConnectionID = connection.ID,
                RepositoryID = Guid.Parse(connection.RepositoryID),
                HistoryType = (previousEntry.Audit.CreatedDate == previousEntry.Audit.ModifiedDate) ? "i" : "u",
                ConnectionType = (int)connection.ConnectionType,
                ConnectionSubType = connection.ConnectionSubType,
                GroupName = connection.Group,
                Name = connection.Name,
                CreationDate = connection.CreationDateTime,
                Description = connection.Description,
                ModifiedDate = previousEntry.Audit.ModifiedDate.ToLocalTime(),
                ModifiedUsername = users.First(u => u.Id.Equals(previousEntry.Audit.ModifiedBy)).Name
            };
            entry.ModifiedLoggedUserName = entry.ModifiedUsername;
            // Data holds the decrypted connection serialized through SerializationManager, not
            // JsonManager.
            entry.Data = SerializationManager.SaveObjectToString(connection);

            return entry;
        }

        private static Entry ConvertConnectionToEntry(Guid dataSourceID, Guid repositoryID, Connection connection, bool excludeSensitivesOrPasswords)
        {
            // Mutates the passed connection. RepositoryID is set first because ResolveSensitives
            // and ResolvePasswords parse it, and the per-user permission overrides are cleared so
            // they are not stored with the entry.
            connection.RepositoryID = repositoryID.ToString();
            connection.Security.RoleOverride = SecurityRoleOverride.Default;
            connection.Security.Permissions = new ConnectionPermission[] { };

            var entry = new Entry();
            entry.Id = connection.ID;
            entry.Metadata = new EntryMetadata();
            entry.Metadata.Name = connection.Name;
            entry.Metadata.Description = connection.Description;
            
            // Resolving must come before encrypting: values still encrypted under the entry's
            // previous keys are decrypted with keys fetched from the server, then encrypted again
            // under fresh 32-byte keys stored base64 in the metadata. When this branch is skipped
            // both keys stay unset.
            if (!excludeSensitivesOrPasswords)
            {
                ResolveSensitives(dataSourceID, connection);
                var sensitiveKey = Managed.GenerateKey(32);
                connection.EncryptSensitives(sensitiveKey);
                entry.Metadata.SensitiveKey = Convert.ToBase64String(sensitiveKey);

                ResolvePasswords(dataSourceID, connection);
                var passwordKey = Managed.GenerateKey(32);
                connection.EncryptPasswords(passwordKey);
                entry.Metadata.PasswordKey = Convert.ToBase64String(passwordKey);
            }

            // The connection, with those fields already encrypted, is then encrypted as a whole
            // with the company key.
            var content = JsonManager.SaveObjectToString(connection);
            entry.Data = Managed.EncryptWithKeyAsBase64String(content, GetCompanyKey(dataSourceID));
            return entry;
        }

        private static Connection ConvertEntryToConnection(Guid dataSourceID, Guid repositoryID, Entry entry)
        {
            // Reverses the last step of ConvertConnectionToEntry; RepositoryID and ID are then
            // overwritten from the requested repository and the entry, whatever the stored JSON
            // holds.
            var decryptedContent = Managed.DecryptWithKeyAsUtf8String(entry.Data, GetCompanyKey(dataSourceID));
            var connection = JsonManager.LoadObjectFromString<Connection>(decryptedContent);
            connection.RepositoryID = repositoryID.ToString();
            connection.ID = entry.Id;
            return connection;
        }

        private static ConnectionLogEntity ConvertLogToConnectionLogEntity(Log log, Guid repositoryID, Guid connectionId, ICollection<UserHistory> users)
        {
            // A log has one time, so start and end are equal. The translated message is a format
            // string filled with the log's arguments; a placeholder index beyond Arguments makes
            // string.Format throw.
            var entry = new ConnectionLogEntity
            {
                RepositoryID = repositoryID,
                ConnectionID = connectionId,
                ID = log.Id,
                StartDateTime = log.DateTime.ToLocalTime(),
                StartDateTimeUTC = log.DateTime,
                EndDateTime = log.DateTime.ToLocalTime(),
                EndDateTimeUTC = log.DateTime,
                Message = string.Format(LocalizationService.Source.GetTranslation(log.Message), log.Arguments),
                Username = users.First(u => u.Id.Equals(log.UserId)).Name,
                CanModify = false
            };
            return entry;
        }

        private static MRUConnection ConvertRecentEntryToMRUConnection(Guid dataSourceID, RecentEntry recentEntry)
        {
            // The stored entry is decrypted like a normal entry, with the recent entry's VaultId
            // as its repository.
            return new MRUConnection(ConvertEntryToConnection(dataSourceID, recentEntry.VaultId, recentEntry.Entry))
            {
                Date = recentEntry.Date.ToLocalTime()
            };
        }

        private static UserEntity ConvertUserToUserEntity(User userToConvert)
        {
            // The server user has a single name, so it fills FullName and FirstName with LastName
            // empty. HasPrivateVault and the CanAdd, CanEdit and CanDelete flags are always true.
            var userEntity = new UserEntity
            {
                UserAccount = new UserAccountEntity
                {
                    ID = userToConvert.Id,
                    Email = userToConvert.Email,
                    FullName = userToConvert.Name,
                    HasPrivateVault = true,
                    CreationDate = userToConvert.Audit.CreatedDate.ToLocalTime(),
                    ModifiedDate = userToConvert.Audit.ModifiedDate.ToLocalTime()
                },
                UserProfile = new UserProfileEntity
                {
                    ID = userToConvert.Id,
                    CreationDate = userToConvert.Audit.CreatedDate.ToLocalTime(),
                    UserID = userToConvert.Id,
                    FirstName = userToConvert.Name,
                    LastName = string.Empty
                },
                UserSecurity = new UserSecurityEntity
                {
                    ID = userToConvert.Id,
                    LoginEmail = userToConvert.Email,
                    Name = userToConvert.Name,
                    IsAdministrator = userToConvert.IsAdministrator,
                    CanAdd = true,
                    CanEdit = true,
                    CanDelete = true
                }
            };
            return userEntity;
        }

        private static ConnectionPermission CreateAPermission(SecurityRoleRight right, bool can, Guid userID)
        {
            var permission = new ConnectionPermission();
            // Example: can false gives Disabled, with Roles holding only the user ID string.
            permission.Override = (can) ? SecurityRoleOverride.Enabled : SecurityRoleOverride.Disabled;
            permission.Right = right;
            permission.Roles = new string[] { userID.ToString() };
            return permission;
        }

        private static void DecryptForeignPasswords(Guid dataSourceID, Connection connection)
        {
            // Foreign passwords reference another entry through source repository and connection
            // IDs; each is decrypted with that entry's password key, one key request per
            // definition.
            var foreignPasswords = connection.GetForeignSensitivePropertyDefinitions(SensitivePropertyType.Password);

            foreach (var sensitivePropertyDefinition in foreignPasswords)
            {
                var client = GetClient(dataSourceID);
                var repositoryId = Guid.Parse(sensitivePropertyDefinition.Value.SourceRepositoryId);
                var vaultId = Guid.Parse(sensitivePropertyDefinition.Value.SourceConnectionId);

                var passwordKey = Convert.FromBase64String(client.GetEntryPasswordKey(repositoryId, vaultId).PasswordKey);

                connection.SetSensitivePropertyValueFromString(sensitivePropertyDefinition, connection.DecryptForeignPassword(sensitivePropertyDefinition.Value, passwordKey));
            }
        }

        private static HubClient GetClient(Guid dataSourceId)
        {
            // A missing client is reported as a 401 ApiException, the same type raised for server
            // errors, so callers that catch ApiException treat it like a refused request.
            if (hubClients.ContainsKey(dataSourceId))
                return hubClients[dataSourceId];

            throw new ApiException("Unauthorized.", 401, string.Empty, null, null);
        }

        private static byte[] GetCompanyKey(Guid dataSourceId)
        {
            // Returns null when not connected; callers hand the result straight to encryption or
            // decryption.
            if (!companyKeys.ContainsKey(dataSourceId))
                return null;

            return companyKeys[dataSourceId];
        }

        private static AuthenticatedUser GetCurrentUserFromCache(Guid dataSourceId)
        {
            // The first call per data source asks the server; later calls return the cached object
            // until Disconnect.
            if (usersCache.ContainsKey(dataSourceId))
                return usersCache[dataSourceId];

            var client = GetClient(dataSourceId);
            var user = client.GetCurrentUser();
            usersCache[dataSourceId] = user;

            return user;
        }

        private static VaultPermission GetVaultPermissions(Vault vault, User user, IEnumerable<Group> groups)
        {
            var vaultPermission = new VaultPermission();

            // Personal vaults grant everything without looking at user or group entries.
            if (vault.Type == VaultType.Personal)
            {
                vaultPermission.AllowAll();
                return vaultPermission;
            }

            // Permission maps are keyed by GUID strings. The user's own entry is merged first,
            // then the entry of each group that has one and lists the user; a user with a direct
            // entry and two such groups goes through three merges.
            if (vault.VaultPermissions.Users.ContainsKey(user.Id.ToString()))
                vaultPermission = vaultPermission.Merge(vault.VaultPermissions.Users[user.Id.ToString()]);

            foreach (var group in groups)
            {
                if (vault.VaultPermissions.Groups.ContainsKey(group.Id.ToString()) && group.UserIds.Contains(user.Id))
                    vaultPermission = vaultPermission.Merge(vault.VaultPermissions.Groups[group.Id.ToString()]);
            }

            return vaultPermission;
        }

        private static void HandlePreLoginException(ApiException e)
        {
            switch (e.StatusCode)
            {
                case 403:
                    // The 403 body is parsed into ForbidResultReason ignoring case; values that
                    // match none of the cases below show AccessDenied.
                    Enum.TryParse(e.Response, true, out ForbidResultReason result);
                    switch (result)
                    {
                        case ForbidResultReason.Required2Fa:
                            UIManager.ShowErrorMessage(UIResources.lbl2FARequiredMessage);
                            break;

                        case ForbidResultReason.Disabled:
                            UIManager.ShowErrorMessage(MsgResources.UserIsDisabledPleaseContactYourAdministratorToEnableYourAccount);
                            break;

                        case ForbidResultReason.InvitationPending:
                            UIManager.ShowErrorMessage(MsgResources.InvitationStateInvalidPleaseContactYourAdministratorToRequestAnInvitation);
                            break;

                        case ForbidResultReason.NeedToAcceptTerms:
                            UIManager.ShowErrorMessage(MsgResources.YouMustDoTheInitialSetupViaTheWeb);
                            break;

                        case ForbidResultReason.BlockedByCountryCodePolicy:
                            UIManager.ShowErrorMessage(MsgResources.YourIPAddressIsNotAllowed);
                            break;

                        default:
                            UIManager.ShowErrorMessage(MsgResources.AccessDenied);
                            break;
                    }
                    break;
                case 500:
                    UIManager.ShowErrorMessage(MsgResources.UnknownError);
                    break;
                // Other status codes show no message; Connect still returns false.
                default:
                    break;
            }
        }

        private static void RemoveClient(Guid dataSourceId)
        {
            hubClients.Remove(dataSourceId);
        }

        private static void RemoveCompanyKey(Guid dataSourceId)
        {
            companyKeys.Remove(dataSourceId);
        }

        private static void SetClient(Guid dataSourceId, HubClient hubClient)
        {
            // Indexer assignment replaces any client already stored for this ID, so a reconnect
            // overwrites it.
            hubClients[dataSourceId] = hubClient;
        }

        private static void SetCompanyKey(Guid dataSourceId, byte[] companyKey)
        {
            // Indexer assignment replaces any key already stored for this ID.
            companyKeys[dataSourceId] = companyKey;
        }
    }
}
