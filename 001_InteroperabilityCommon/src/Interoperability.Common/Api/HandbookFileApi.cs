/*
 * Fetches one handbook file by its own ID, or lists the files of a handbook, by formatting the
 * GUID into a route and passing it to the shared RestClient. The single-file call uses RoutePrefix
 * and yields a HandbookFileDownload. The list call yields AssetHandbookFile items from the
 * handbook's "/files" route.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http;


namespace Daldevel.Hub.Interoperability.Api
{
    public class HandbookFileApi
    {
        private const string RoutePrefix = "/hub/v1/handbook-files/{0}";
        private const string RoutePrefixHandbooks = "/hub/v1/handbooks/{0}";

        private RestClient RestClient { get; set; }

        public HandbookFileApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<HandbookFileDownload> GetFile(Guid fileID)
        {
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, RoutePrefix, fileID);
            return RestClient.GetInfoDataRequest<HandbookFileDownload>(routePrefixId);
        }

        public InfoMultipleDataEntity<AssetHandbookFile> GetFiles(Guid handbookID)
        {
            var files = string.Format(CultureInfo.InvariantCulture, "/hub/v1/handbooks/{0}/files", handbookID);
            return RestClient.GetInfoMultipleDataRequest<AssetHandbookFile>(files);
        }
    }
}
