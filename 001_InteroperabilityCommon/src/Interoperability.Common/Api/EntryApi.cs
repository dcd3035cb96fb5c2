/*
 * Exposes per-entry calls over the shared RestClient: delete, read, document download, credential
 * resolution and an internal update. Routes are built from the entry GUID. For reads and updates,
 * the string from QueryArguments.ToQueryString is appended straight after the path, so that string
 * must supply any separator itself. Update sends the value returned by
 * CloneForSerialization(false), not the object the caller passed.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Globalization;

namespace Daldevel.Hub.Interoperability.Api
{
    public class EntryApi
    {
        private const string RoutePrefix = "/hub/v1/entries/{0}";

        private RestClient RestClient { get; set; }

        public EntryApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public DeleteInfoEntity Delete(Guid entryID)
        {
            var routePrefix = string.Format(CultureInfo.InvariantCulture, RoutePrefix, entryID);
            return RestClient.DeleteRequest(routePrefix);
        }

        public InfoDataEntity<AssetEntry> Get(Guid entryID, GetEntryQueryArguments args = null)
        {
            var queryArgs = QueryArguments.ToQueryString(args);
            // Reads use the "/rdm" sub-route; for example, when ToQueryString returns an empty
            // string the route is "/hub/v1/entries/{id}/rdm" with nothing after it.
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, "/hub/v1/entries/{0}/rdm{1}", entryID, queryArgs);
            return RestClient.GetInfoDataRequest<AssetEntry>(routePrefixId);
        }

        public InfoDataEntity<AssetDocument> DownloadDocument(Guid entryID)
        {
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, "/hub/v1/entries/{0}/document-content", entryID);
            return RestClient.GetData<AssetDocument>(routePrefixId);
        }

        public InfoDataEntity<AssetCredentialsResolved> ResolveCredentials(Guid entryID)
        {
            var resolveCredential = string.Format(CultureInfo.InvariantCulture, "/hub/v1/entries/{0}/credentials-result", entryID);
            return RestClient.GetInfoDataRequest<AssetCredentialsResolved>(resolveCredential);
        }

        #region Internal
        internal InfoDataEntity<AssetEntry> Update(AssetEntry assetEntryUpdated, UpdateEntryQueryArguments updateEntryQueryArguments)
        {
            // The null check must come first because the route below dereferences
            // assetEntryUpdated.ID.
            if (assetEntryUpdated == null)
            {
                throw new ArgumentNullException(nameof(assetEntryUpdated));
            }

            var queryArgs = QueryArguments.ToQueryString(updateEntryQueryArguments);
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, "/hub/v1/entries/{0}{1}", assetEntryUpdated.ID, queryArgs);
            // The PUT body is whatever CloneForSerialization(false) returns, while the route keeps
            // the ID read from the passed entry.
            var entryFinalUpdate = assetEntryUpdated.CloneForSerialization(false);
            return RestClient.PutRequest<AssetEntry, InfoDataEntity<AssetEntry>>(routePrefixId, entryFinalUpdate);
        }

        #endregion
    }
}
