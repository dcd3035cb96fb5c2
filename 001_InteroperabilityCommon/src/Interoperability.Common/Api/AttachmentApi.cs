/*
 * Wraps three attachment endpoints of the hub REST service. Each call formats a GUID into a path
 * and hands it to the RestClient given at construction. Metadata and content for one attachment
 * are keyed by the attachment ID, while the summaries list is keyed by the owning element's ID.
 * Content goes through RestClient.GetData rather than GetInfoDataRequest, the same call
 * EntryApi.DownloadDocument uses for document bytes.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Globalization;


namespace Daldevel.Hub.Interoperability.Api
{
    public class AttachmentApi
    {
        private const string RoutePrefixAttachment = "/hub/v1/attachments/{0}";
        private const string RoutePrefixAttachmentSummaries = "/hub/v1/elements/{0}";

        private RestClient RestClient { get; set; }

        public AttachmentApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<AssetAttachment> GetAttachment(Guid attachmentID)
        {
            var routePrefixAttachment = string.Format(CultureInfo.InvariantCulture, RoutePrefixAttachment, attachmentID);
            return RestClient.GetInfoDataRequest<AssetAttachment>(routePrefixAttachment);
        }

        public InfoMultipleDataEntity<AssetAttachmentSummary> GetAttachmentsSummaries(Guid elementId)
        {
            var routePrefixAttachmentSummaries = string.Format(CultureInfo.InvariantCulture, "/hub/v1/elements/{0}/attachments", elementId);
            return RestClient.GetInfoMultipleDataRequest<AssetAttachmentSummary>(routePrefixAttachmentSummaries);
        }

        public InfoDataEntity<AssetAttachmentWithContent> GetAttachmentWithContent(Guid attachmentID)
        {
            // This route differs from the one GetAttachment builds only by its trailing "/content"
            // segment.
            var routePrefixAttachmentWithContent = string.Format(CultureInfo.InvariantCulture, "/hub/v1/attachments/{0}/content", attachmentID);
            return RestClient.GetData<AssetAttachmentWithContent>(routePrefixAttachmentWithContent);
        }
    }
}
