/*
 * Base class for a Hub server session that turns HubEntry objects into AssetEntry payloads, calls
 * the REST API through interoperabilityComponent and wraps every reply in a HubRequestResult.
 * Outgoing entries pass through ToAsset, then WithDocumentation, then EncryptAssetEntry. Incoming
 * entries are decrypted only on request and rebuilt by CreateEntry, which picks the subclass by
 * entry definition key. The cryptography and the Connect and Restore steps are abstract, and this
 * class assigns only serverInformation, so the subclass must set interoperabilityComponent before
 * any API method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.Hub.Interoperability.Api;
using Daldevel.Hub.Interoperability.Attributes;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Entities.Document;
using Daldevel.Hub.Interoperability.Entities.Entries;

namespace Daldevel.Hub.Interoperability.Entities.Instances
{
    /// <summary>
    /// A session with a Daldevel Hub server: vaults and entries through the REST API, with the encryption of
    /// sensitive data left to the server version's subclass.
    /// </summary>
    public abstract class HubInstance
    {
        /// <summary>
        /// The key WithDocumentation writes; an existing property with this key is replaced, not
        /// duplicated.
        /// </summary>
        private const string DocumentationPropertyKey = "!Documentation";

        /// <summary>
        /// Cache from entry definition key to HubEntry subclass, shared by all instances and filled
        /// on the first CreateEntry call.
        /// </summary>
        private static Dictionary<string, Type> entryTypes;

        protected RestClient restClient;
        protected InteroperabilityApi interoperabilityComponent;
        protected AssetServerInformation serverInformation;
        protected HubUser currentUser;

        protected HubInstance(AssetServerInformation serverInformation)
        {
            this.serverInformation = serverInformation;
        }

        public HubUser CurrentUser => currentUser;

        public abstract void Connect(string baseAddress, string masterkey, LucidContext lucidContext);

        public abstract void Restore(string baseAddress, string tokenId, byte[] sessionKey, LucidContext lucidContext);

        public abstract byte[] DecryptFile(byte[] fileToDecrypt);

        public abstract string DecryptPassword(string password);

        public abstract byte[] EncryptFile(byte[] fileToEncrypt);

        public abstract string EncryptPassword(string password);

        protected abstract void DecryptAssetPropertySensitiveData(AssetEntry entry);

        protected abstract void EncryptAssetPropertySensitiveData(AssetEntry entry);

        #region Vaults

        public HubRequestResult<HubVault[]> GetVaults()
        {
            var result = interoperabilityComponent.Repositories.Get();
            // A reply with no data gives null rather than an empty array, while Success still
            // reflects the server result.
            return ToResult(result, result.Data?.Select(r => new HubVault(r)).ToArray());
        }

        public HubRequestResult<HubVault> GetVault(Guid vaultID)
        {
            var result = interoperabilityComponent.Repository.Get(vaultID);
            return ToResult(result, result.Data == null ? null : new HubVault(result.Data));
        }

        public HubRequestResult<HubVault> AddVault(HubVault vault)
        {
            var result = interoperabilityComponent.Repositories.Create(vault.ToAssetRepository());
            return ToResult(result, result.Data == null ? null : new HubVault(result.Data));
        }

        public HubRequestResult<HubVault> UpdateVault(HubVault vault, AssetRepository assetRepository)
        {
            var result = interoperabilityComponent.Repository.Update(vault.ToAssetRepository(assetRepository));
            return ToResult(result, result.Data == null ? null : new HubVault(result.Data));
        }

        public HubRequestResult<bool> DeleteVault(Guid vaultID)
        {
            var result = interoperabilityComponent.Repository.Delete(vaultID);
            // Data is true only when the server reports Success, so it always equals the result's
            // Success flag.
            return ToResult(result, result.Result == SaveResult.Success);
        }

        #endregion

        #region Entries

        public HubRequestResult<HubEntry[]> GetEntrySummaries(Guid vaultID)
        {
            var result = interoperabilityComponent.Folder.GetChildElements(vaultID);
            // Folders are skipped, and entries whose key matches no known subclass, or whose
            // subclass lacks a suitable constructor, are dropped rather than returned as null.
            var entries = result.Data?.Where(e => !e.IsFolder).Select(CreateEntry).Where(e => e != null).ToArray();
            return ToResult(result, entries);
        }

        public HubRequestResult<HubEntry> GetEntry(Guid entryID, bool getPassword)
        {
            var result = interoperabilityComponent.Entry.Get(entryID, new GetEntryQueryArguments { IncludeSensitiveData = getPassword });
            if (result.Data == null)
            {
                return ToResult<HubEntry>(result, null);
            }

            // Decryption changes the asset in place before CreateEntry reads it, so the built
            // entry holds plain text; with getPassword false, IncludeSensitiveData is false and no
            // decryption is attempted.
            if (getPassword)
            {
                DecryptAssetEntry(result.Data);
            }

            return ToResult(result, CreateEntry(result.Data));
        }

        public HubRequestResult<HubEntry> AddEntry(HubEntry hubEntry, string documentation)
        {
            AssetEntry assetEntry = EncryptAssetEntry(WithDocumentation(hubEntry.ToAsset(), documentation));
            // An entry with no vault is created under Guid.Empty.
            var result = interoperabilityComponent.Folder.CreateEntry(hubEntry.VaultID ?? Guid.Empty, assetEntry);
            return ToResult(result, result.Data == null ? null : CreateEntry(result.Data));
        }

        public HubRequestResult<HubEntry> UpdateEntry(HubEntry hubEntry, AssetEntry assetEntry, string documentation, bool keepPasswordHistory)
        {
            // Built on top of the given server asset through ToAsset(assetEntry), then documented
            // and encrypted as in AddEntry.
            AssetEntry updated = EncryptAssetEntry(WithDocumentation(hubEntry.ToAsset(assetEntry), documentation));
            var result = interoperabilityComponent.Entry.Update(updated, new UpdateEntryQueryArguments { KeepPasswordHistory = keepPasswordHistory });
            return ToResult(result, result.Data == null ? null : CreateEntry(result.Data));
        }

        public HubRequestResult<DocumentEntry> GetDocument(Guid documentEntryID)
        {
            var entry = interoperabilityComponent.Entry.Get(documentEntryID);
            if (entry.Data == null)
            {
                return ToResult<DocumentEntry>(entry, null);
            }

            // Metadata first, then content; a failure of either returns that call's status with
            // null data, and on success the download call's status is reported.
            var content = interoperabilityComponent.Entry.DownloadDocument(documentEntryID);
            if (content.Data == null)
            {
                return ToResult<DocumentEntry>(content, null);
            }

            // Only the file content goes through DecryptFile; the name and media type are copied
            // as received.
            var document = new DocumentEntry(entry.Data)
            {
                File = DecryptFile(content.Data.Content),
                Filename = content.Data.Filename,
                MediaType = content.Data.MediaType
            };
            return ToResult(content, document);
        }

        #endregion

        private static AssetEntry WithDocumentation(AssetEntry assetEntry, string documentation)
        {
            // Null or empty documentation leaves Properties untouched, including any documentation
            // already there; otherwise Properties must not be null, since Where is called on it.
            if (!string.IsNullOrEmpty(documentation))
            {
                // Null elements pass this filter and are kept; the new documentation property is
                // appended last.
                var properties = assetEntry.Properties.Where(p => p?.PropertyDefinitionKey != DocumentationPropertyKey).ToList();
                properties.Add(new AssetProperty(DocumentationPropertyKey, AssetPropertyType.Text, documentation));
                assetEntry.Properties = properties.ToArray();
            }

            return assetEntry;
        }

        private AssetEntry EncryptAssetEntry(AssetEntry assetEntry)
        {
            // Order: credential password, then document content, then the subclass hook for
            // properties; the asset is changed in place and the same object returned. An empty
            // password is left as it is.
            if (!string.IsNullOrEmpty(assetEntry.Credentials?.Password))
            {
                assetEntry.Credentials.Password = EncryptPassword(assetEntry.Credentials.Password);
            }

            // A document entry with null content is sent without encrypting anything.
            if (assetEntry.HasDocument && assetEntry.DocumentWithContent.Content != null)
            {
                assetEntry.DocumentWithContent.Content = EncryptFile(assetEntry.DocumentWithContent.Content);
            }

            EncryptAssetPropertySensitiveData(assetEntry);
            return assetEntry;
        }

        private void DecryptAssetEntry(AssetEntry assetEntry)
        {
            // The same steps as EncryptAssetEntry minus the document; file content is decrypted
            // only in GetDocument.
            if (!string.IsNullOrEmpty(assetEntry.Credentials?.Password))
            {
                assetEntry.Credentials.Password = DecryptPassword(assetEntry.Credentials.Password);
            }

            DecryptAssetPropertySensitiveData(assetEntry);
        }

        /// <summary>
        /// The HubEntry subclass whose EntryDefinitionKey attribute matches the asset's, built from it.
        /// </summary>
        public static HubEntry CreateEntry(AssetEntrySummary asset)
        {
            if (entryTypes == null)
            {
                // Scans only the assembly that declares HubEntry; when two classes share a key,
                // the group keeps the first one the scan returns.
                entryTypes = typeof(HubEntry).Assembly.GetTypes()
                    .Where(t => typeof(HubEntry).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<EntryDefinitionKeyAttribute>() != null)
                    .GroupBy(t => t.GetCustomAttribute<EntryDefinitionKeyAttribute>().EntryDefinitionKey)
                    .ToDictionary(g => g.Key, g => g.First());
            }

            Type type;
            // A null asset, a null key or an unknown key all give null rather than an exception.
            if (asset?.EntryDefinitionKey == null || !entryTypes.TryGetValue(asset.EntryDefinitionKey, out type))
            {
                return null;
            }

            // Prefers a constructor taking the asset's runtime type, else one taking
            // AssetEntrySummary: an AssetEntry with key !Document picks DocumentEntry(AssetEntry).
            // A class with neither constructor yields null.
            var constructor = type.GetConstructor(new[] { asset.GetType() }) ?? type.GetConstructor(new[] { typeof(AssetEntrySummary) });
            return (HubEntry)constructor?.Invoke(new object[] { asset });
        }

        private static HubRequestResult<T> ToResult<T>(BaseResultEntity result, T data)
        {
            // Success only for SaveResult.Success; null messages become empty strings, so callers
            // need no null checks.
            return new HubRequestResult<T>
            {
                Success = result.Result == SaveResult.Success,
                Result = result.Result,
                Data = data,
                Message = result.ErrorMessage ?? string.Empty,
                DetailedMessage = result.DetailedErrorMessage ?? string.Empty
            };
        }
    }
}
