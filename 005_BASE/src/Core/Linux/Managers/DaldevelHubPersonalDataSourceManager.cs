/*
 * Works against a personal hub data source through a per-data-source HTTP client and a decrypted
 * data key, kept in two static dictionaries keyed by data source ID. Connect fills both and
 * Disconnect clears both. Every other call resolves the client through GetClient, which throws
 * when it is absent, and the key through GetDataKey, which returns null. Entries, favorites and
 * attachment metadata are stored as JSON that is encrypted with the data key and base64-encoded,
 * and reads reverse those steps. Passwords and sensitive fields are also encrypted inside the
 * connection before it is serialized, so they carry two layers of encryption.
 */
using Daldevel.Cryptography;
using Daldevel.HubPersonal.Clients;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DaldevelHubPersonalDataSourceManager
    {
        /// <summary>
        /// Holds an entry only between Connect and Disconnect for that data source.
        /// </summary>
        static readonly Dictionary<Guid, HubPersonalClient> hubClients = new Dictionary<Guid, HubPersonalClient>();
        /// <summary>
        /// The same key serves whole-entry encryption and the field-level password and sensitive
        /// encryption.
        /// </summary>
        static readonly Dictionary<Guid, byte[]> dataKeys = new Dictionary<Guid, byte[]>();

        public static bool IsCurrentDataSource
        {
            get { return ConnectionManager.DataSource is HubPersonalConnectionDataSource; }
        }

        public static void AddRecentlyUsed(Guid dataSourceID, Connection connection)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.AddRecentlyUsed(connection.ID);
        }

        /// <summary>
        /// The date is converted to UTC before sending. Any exception, including the not-connected
        /// one from GetClient, is reported as false.
        /// </summary>
        public static bool ClearDeletedEntriesBefore(Guid dataSourceID, DateTime date)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            try
            {
                client.ClearDeletedEntriesBeforeDate(date.ToUniversalTime());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void ClearRecentlyUsed(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.ClearRecentlyUsedEntries();
        }

        /// <summary>
        /// Any failure while fetching the user is swallowed, so an unreachable server gets the same
        /// "initialize your vault" message as an uninitialized vault. The key is unwrapped in two
        /// steps. The supplied private key bytes decrypt privateKeyBase64Url into an X25519 private
        /// key, and that key decrypts the user's DkPrivateKey into the data key. Nothing is stored
        /// unless the data key comes back non-null.
        /// </summary>
        public static bool Connect(HubPersonalConnectionDataSource dataSource, string privateKeyBase64Url, byte[] privateKeyBytes)
        {
            HubPersonalClient hubClient = new HubPersonalClient(new HttpClient(new HubPersonalClientDelegate(dataSource.WebAuthentication)));
            hubClient.BaseUrl = dataSource.Server;

            User user = null;
            try
            {
                user = hubClient.GetUser();
            }
            catch
            {
                //intentionally nothing
            }

            if (string.IsNullOrEmpty(user?.DkPrivateKey))
            {
                UIManager.ShowMessage("Please visit Hub Personal website to initialize your vault");
                return false;
            }

            byte[] X25519PrivateKeyBytes = Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64Url(privateKeyBase64Url), privateKeyBytes);
            byte[] DataKey = Managed.DecryptAsymmetric(Cryptography.Utils.DecodeFromBase64(user.DkPrivateKey), X25519PrivateKeyBytes);
            if (DataKey == null)
            {
                UIManager.ShowMessage(MsgResources.UnknownError);
                return false;
            }

            // Key and client are stored together, so after this call both lookups succeed for
            // dataSource.ID.
            SetDataKey(dataSource.ID, DataKey);
            SetClient(dataSource.ID, hubClient);

            return true;
        }

        /// <summary>
        /// entry.Data is base64 text. It is decoded, decrypted with the data key, read as UTF-8 and
        /// parsed as JSON.
        /// </summary>
        public static Connection ConvertEntryToConnection(Guid dataSourceID, Entry entry)
        {
            return JsonManager.LoadObjectFromString<Connection>(DecryptDataAsUTF8String(dataSourceID, entry.Data));
        }

        public static string DecryptDataAsUTF8String(Guid dataSourceId, string base64Data)
        {
            return Cryptography.Utils.ByteArrayToUtf8String(DecryptData(dataSourceId, base64Data));
        }

        /// <summary>
        /// The request sent is the client's clear of deleted entries.
        /// </summary>
        public static void DeleteAllEntries(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.ClearDeletedEntries();
        }

        public static void DeleteAttachment(Guid dataSourceId, Guid connectionId, Guid attachmentId)
        {
            HubPersonalClient client = GetClient(dataSourceId);
            client.DeleteAttachment(connectionId, attachmentId);
        }

        public static void DeleteEntry(Guid dataSourceID, Guid connectionID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.DeleteEntry(connectionID);
        }

        public static void DeleteEntryHistory(Guid dataSourceID, Guid connectionID, Guid historyUuid)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            client.DeleteEntryHistory(connectionID, historyUuid);
        }

        /// <summary>
        /// Same pattern as ClearDeletedEntriesBefore: the date goes to UTC and any failure becomes
        /// false.
        /// </summary>
        public static bool DeleteEntryHistoryBefore(Guid dataSourceID, DateTime date)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            try
            {
                client.ClearEntryHistoryBefore(date.ToUniversalTime());
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removing an ID that is not present does nothing. Afterwards GetClient throws and
        /// GetDataKey returns null for this ID.
        /// </summary>
        public static void Disconnect(Guid dataSourceID)
        {
            RemoveClient(dataSourceID);
            RemoveDataKey(dataSourceID);
        }

        /// <summary>
        /// A null content returns null. Otherwise the base64 content is decoded and decrypted with
        /// the data key.
        /// </summary>
        public static byte[] DownLoadAttachment(Guid dataSourceID, Guid attachmentId)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            GetAttachmentResponse item = client.DownloadAttachment(attachmentId);

            if (item.Content == null)
                return null;

            return DecryptData(dataSourceID, item.Content);
        }

        public static IEnumerable<AttachmentItem> GetConnectionAttachments(Guid dataSourceId, Connection connection, bool getContent)
        {
            return GetConnectionAttachments(dataSourceId, connection.ID, getContent);
        }

        /// <summary>
        /// The attachment list is fetched immediately, but the Select runs lazily. Metadata is
        /// decrypted only when the result is enumerated, and again on each enumeration, so the data
        /// key must still be registered at that time.
        /// </summary>
        public static IEnumerable<AttachmentItem> GetConnectionAttachments(Guid dataSourceId, Guid connectionId, bool getContent)
        {
            HubPersonalClient client = GetClient(dataSourceId);
            IEnumerable<GetAttachmentResponse> attachments = client.GetEntryAttachments(connectionId);

            return attachments.Select(r =>
            {
                AttachmentItem metaData = JsonManager.LoadObjectFromString<AttachmentItem>(DecryptDataAsUTF8String(dataSourceId, r.MetaData));

                // Make sure ConnectionID is properly set.
                metaData.ConnectionID = connectionId;

                return metaData;
            });
        }

        public static List<EntryHistory> GetConnectionHistory(Guid dataSourceID, Guid connectionID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            IEnumerable<EntryHistory> history = client.GetEntryHistory(connectionID);
            return history.ToList();
        }

        public static EntryHistory GetConnectionHistory(Guid dataSourceID, Guid connectionID, Guid historyUuid)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            EntryHistory item = client.GetEntryHistoryItem(connectionID, historyUuid);
            return item;
        }

        /// <summary>
        /// Entries are converted eagerly, and PreparePasswords runs on each connection before it is
        /// returned.
        /// </summary>
        public static Connection[] GetConnections(Guid dataSourceID)
        {
            IEnumerable<Entry> entries = GetClient(dataSourceID).GetEntries();
            List<Connection> list = GetConnectionListFromEntries(dataSourceID, entries);
            return list.ToArray();
        }

        public static IEnumerable<Entry> GetDeletedEntries(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            return client.GetDeletedEntries();
        }

        public static FavoriteFolderContainer GetFavorites(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);
            FavoriteEntry apiResult = client.GetFavorites();
            return JsonManager.LoadObjectFromString<FavoriteFolderContainer>(DecryptDataAsUTF8String(dataSourceID, apiResult.Data));
        }

        /// <summary>
        /// The favorites are stored as encrypted JSON and are re-serialized here through
        /// SerializationManager.
        /// </summary>
        public static string GetFavoritesAsXMLString(Guid dataSourceID)
        {
            FavoriteFolderContainer item = GetFavorites(dataSourceID);
            return SerializationManager.SaveObjectToString(item);
        }

        public static List<MRUConnection> GetRecentlyUsed(Guid dataSourceID)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            IEnumerable<RecentlyUsedEntry> apiResult = client.GetRecentlyUsedEntries();
            // Only the date part of the timestamp is kept. For example, a use at 14:30 is recorded
            // at midnight of that day.
            return apiResult.Select(recent => new MRUConnection(ConvertEntryToConnection(dataSourceID, recent.Entry)){Date = recent.Timestamp.Date}).ToList();
        }

        /// <summary>
        /// A value that is not encrypted is returned as given. An encrypted value is decrypted with
        /// the data key. If decryption yields null, the still-encrypted data is returned instead of
        /// failing.
        /// </summary>
        public static string ResolvePassword(Guid dataSourceID, string password)
        {
            SensitiveProperty tmp = Connection.LoadSensitivePropertyFromValue(password);
            if (!tmp.IsEncrypted())
            {
                return password;
            }
            else
            {
                return Managed.DecryptWithKeyAsUtf8String(tmp.Data, GetDataKey(dataSourceID), null) ?? tmp.Data;
            }
        }

        /// <summary>
        /// Returns early unless at least one password is encrypted. Otherwise the connection's own
        /// passwords are decrypted first, then the foreign password properties.
        /// </summary>
        public static void ResolvePasswords(Guid dataSourceID, Connection connection)
        {
            if (!connection.IsAnyPasswordEncrypted())
            {
                return;
            }

            connection.DecryptPasswords(GetDataKey(dataSourceID));
            DecryptForeignPasswords(dataSourceID, connection);
        }

        /// <summary>
        /// Unlike ResolvePassword, an encrypted value here goes through the entry-level base64
        /// decryption path.
        /// </summary>
        public static string ResolveSensitiveOrPassword(Guid dataSourceID, Connection connection, string value)
        {
            SensitiveProperty sensitiveProperty = Connection.LoadSensitivePropertyFromValue(value);

            if (!sensitiveProperty.IsEncrypted())
            {
                return sensitiveProperty.Data;
            }

            return DecryptDataAsUTF8String(dataSourceID, sensitiveProperty.Data);
        }

        public static void ResolveSensitives(Guid dataSourceID, Connection connection)
        {
            if (!connection.IsAnySensitiveEncrypted())
            {
                return;
            }

            connection.DecryptSensitives(GetDataKey(dataSourceID));
        }

        /// <summary>
        /// Each history snapshot is deserialized and checked for duplicates, and duplicates are
        /// skipped. A non-folder entry whose folder no longer exists is moved to the root. The
        /// entry is then re-encrypted and restored. Only responses with status 200 are counted. For
        /// example, three snapshots with one duplicate, one 200 and one 500 return 1.
        /// </summary>
        public static int ResurrectEntries(Guid dataSourceID, ConnectionHistoryEntity[] connectionHistoryEntities)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            int successCount = 0;

            foreach (ConnectionHistoryEntity connectionHistoryEntity in connectionHistoryEntities)
            {
                Connection connection = SerializationManager.LoadObjectFromString<Connection>(connectionHistoryEntity.Data, false);

                GroupConnectionTypeManager.IsDuplicate(connection, false, true);
                if (GroupConnectionTypeManager.IsDuplicate(connection, false, true))
                {
                    continue;
                }

                //reset folder if not existing
                if (ConnectionManager.Groups.All(folder => folder.Group != connection.Group) && connection.ConnectionType != ConnectionType.Group)
                {
                    connection.Group = string.Empty;
                }

                SaveEntriesRequest request = new SaveEntriesRequest
                {
                    EntryId = connection.ID,
                    Data = EncryptConnectionAsBase64String(dataSourceID, connection)
                };

                HubPersonalApiResult result = client.RestoreEntry(request);

                if (result.StatusCode == 200)
                {
                    successCount++;
                }
            }
            return successCount;
        }

        public static bool SafeDelete(Guid dataSourceID, Guid connectionId)
        {
            // The client lookup is outside the try, so a data source that is not connected throws
            // here instead of returning false.
            HubPersonalClient client = GetClient(dataSourceID);
            try
            {
                FavoriteFolderContainer favorites = GetFavorites(dataSourceID);
                // Find takes only the first favorite folder whose semicolon list holds the ID, so
                // only that folder is cleaned.
                FavoriteFolder favorite = favorites?.Folders.Find(f => f.IDList.Split(';').Contains(connectionId.ToString()));
                if (favorite != null)
                {
                    // For example, IDList "a;b;c" with b removed becomes "a;c".
                    favorite.IDList = string.Join(";", favorite.IDList.Split(';').Where(id => id != connectionId.ToString()).ToArray());
                    favorite.Payloads = favorite.Payloads.Where(p => p.ID != connectionId.ToString()).ToArray();
                    // Favorites are saved before the delete call. If the delete then fails, the
                    // favorites change has already been made and false is returned.
                    SaveFavorites(dataSourceID, favorites);
                }

                client.SafeDeleteEntry(connectionId);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Metadata and content are encrypted separately. The content is sent only when data is
        /// given, so a metadata-only update leaves it out.
        /// </summary>
        public static void SaveAttachment(Guid dataSourceID, AttachmentItem attachmentItem, byte[] data = null)
        {
            UpdateAttachmentRequest request = new UpdateAttachmentRequest
            {
                AttachmentId = attachmentItem.ID,
                EntryId = attachmentItem.ConnectionID,
                MetaData = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(attachmentItem, formatting: Formatting.None)),
                MimeType = FileManager.GetMIMEType(attachmentItem.Filename)
            };

            if (data != null)
            {
                request.Attachment = EncryptDataAsBase64String(dataSourceID, data);
            }

            HubPersonalClient client = GetClient(dataSourceID);
            client.UploadAttachment(request);
        }

        /// <summary>
        /// The conversion encrypts the caller's connection fields in place before serializing.
        /// OpenEntry saves are not added to recently used. The result is always true, and client
        /// errors reach the caller.
        /// </summary>
        public static bool? SaveConnection(Guid dataSourceID, Connection connection)
        {
            Entry entry = ConvertConnectionToEntry(dataSourceID, connection);
            HubPersonalClient client = GetClient(dataSourceID);

            SaveEntriesRequest request = new SaveEntriesRequest
            {
                Data = entry.Data,
                EntryId = entry.Id,
                AddToRecentlyUsed = connection.ConnectionType != ConnectionType.OpenEntry
            };
            client.SaveEntry(request);

            return true;
        }

        /// <summary>
        /// The incoming string is read as a serialized favorites container and stored again as
        /// encrypted JSON.
        /// </summary>
        public static void SaveFavorites(Guid dataSourceID, string cacheID, string data)
        {
            SaveFavorites(dataSourceID, SerializationManager.LoadObjectFromString<FavoriteFolderContainer>(data, false));
        }

        /// <summary>
        /// Sensitives are encrypted only when none is already encrypted, and passwords follow the
        /// same rule. The whole JSON is then encrypted again with the same key. The caller's
        /// connection object is modified.
        /// </summary>
        private static Entry ConvertConnectionToEntry(Guid dataSourceID, Connection connection)
        {
            Entry entry = new Entry
            {
                Id = connection.ID
            };

            if (!connection.IsAnySensitiveEncrypted())
            {
                // Make sure all sensitives are encrypted.
                connection.EncryptSensitives(GetDataKey(dataSourceID));
            }

            if (!connection.IsAnyPasswordEncrypted())
            {
                connection.EncryptPasswords(GetDataKey(dataSourceID));
            }

            entry.Data = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(connection, formatting: Formatting.None));

            return entry;
        }

        /// <summary>
        /// With no registered key, a null key is passed to Managed.Decrypt.
        /// </summary>
        private static byte[] DecryptData(Guid dataSourceId, string base64Data)
        {
            byte[] data = Cryptography.Utils.DecodeFromBase64(base64Data);

            return DecryptData(dataSourceId, data);
        }

        private static byte[] DecryptData(Guid dataSourceId, byte[] data)
        {
            byte[] dataKey = GetDataKey(dataSourceId);

            return Managed.Decrypt(data, dataKey);
        }

        private static void DecryptForeignPasswords(Guid dataSourceID, Connection connection)
        {
            foreach (SensitivePropertyDefinition sensitivePropertyDefinition in connection.GetForeignSensitivePropertyDefinitions(SensitivePropertyType.Password))
            {
                connection.SetSensitivePropertyValueFromString(sensitivePropertyDefinition,
                    connection.DecryptForeignPassword(sensitivePropertyDefinition.Value, GetDataKey(dataSourceID)));
            }
        }

        /// <summary>
        /// Unlike ConvertConnectionToEntry, no field-level encryption is applied first. The
        /// connection is serialized as it stands.
        /// </summary>
        private static string EncryptConnectionAsBase64String(Guid dataSourceID, Connection connection)
        {
            return EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(connection, formatting: Formatting.None));
        }

        private static byte[] EncryptData(Guid dataSourceID, string jsonStringData)
        {
            byte[] data = Cryptography.Utils.StringToUtf8ByteArray(jsonStringData);

            return EncryptData(dataSourceID, data);
        }

        private static byte[] EncryptData(Guid dataSourceID, byte[] data)
        {
            byte[] dataKey = GetDataKey(dataSourceID);

            return Managed.Encrypt(data, dataKey);
        }

        private static string EncryptDataAsBase64String(Guid dataSourceID, byte[] data)
        {
            return Cryptography.Utils.EncodeToBase64String(EncryptData(dataSourceID, data));
        }

        private static string EncryptJSONStringDataAsBase64String(Guid dataSourceID, string jsonStringData)
        {
            return Cryptography.Utils.EncodeToBase64String(EncryptData(dataSourceID, jsonStringData));
        }

        /// <summary>
        /// A missing client is raised as HubPersonalApiException with status 401 and the message
        /// "Unauthorized."
        /// </summary>
        private static HubPersonalClient GetClient(Guid dataSourceID)
        {
            if (hubClients.ContainsKey(dataSourceID))
            {
                return hubClients[dataSourceID];
            }
            else
            {
                throw new HubPersonalApiException("Unauthorized.", 401, string.Empty, null, null);
            }
        }

        private static List<Connection> GetConnectionListFromEntries(Guid dataSourceID, IEnumerable<Entry> entries)
        {
            List<Connection> list = new List<Connection>();

            foreach (Entry entry in entries)
            {
                Connection connection = ConvertEntryToConnection(dataSourceID, entry);
                connection.PreparePasswords();
                list.Add(connection);
            }

            return list;
        }

        /// <summary>
        /// Returns null instead of throwing, so callers that pass the key on handle the absent-key
        /// case themselves.
        /// </summary>
        private static byte[] GetDataKey(Guid dataSourceID)
        {
            if (!dataKeys.ContainsKey(dataSourceID))
            {
                return null;
            }
            else
            {
                return dataKeys[dataSourceID];
            }
        }

        private static void RemoveClient(Guid dataSourceID)
        {
            hubClients.Remove(dataSourceID);
        }

        private static void RemoveDataKey(Guid dataSourceID)
        {
            dataKeys.Remove(dataSourceID);
        }

        private static void SaveFavorites(Guid dataSourceID, FavoriteFolderContainer favorites)
        {
            HubPersonalClient client = GetClient(dataSourceID);

            // Guid.Parse throws when CacheID is null or not a GUID, and the save is then never
            // sent.
            FavoriteEntry entry = new FavoriteEntry()
            {
                Id = Guid.Parse(favorites.CacheID),
                Data = EncryptJSONStringDataAsBase64String(dataSourceID, JsonManager.SaveObjectToString(favorites, formatting: Formatting.None))
            };
            client.SaveFavorites(entry);
        }

        static void SetClient(Guid dataSourceID, HubPersonalClient hubClient)
        {
            // The indexer overwrites an existing client, so reconnecting replaces the earlier one.
            hubClients[dataSourceID] = hubClient;
        }

        static void SetDataKey(Guid dataSourceID, byte[] dataKey)
        {
            dataKeys[dataSourceID] = dataKey;
        }
    }
}
