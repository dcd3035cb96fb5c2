/*
 * Reads handbook pages, one at a time by page ID or as summaries per handbook, and saves an edited
 * page with a PUT, all through the shared RestClient. GetPage and Update share the
 * "/hub/v1/handbook-pages/{id}" route, so a page obtained from GetPage can be changed and sent
 * back through Update.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http;


namespace Daldevel.Hub.Interoperability.Api
{
    public class HandbookPageApi
    {
        private const string RoutePrefix = "/hub/v1/handbook-pages/{0}";
        private const string RoutePrefixHandbooks = "/hub/v1/handbooks/{0}";

        private RestClient RestClient { get; set; }

        public HandbookPageApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<AssetHandbookPage> Update(AssetHandbookPage page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            // The ID is captured before page is replaced by the result of
            // CloneForSerialization(true), so the route uses the ID of the object the caller
            // passed.
            var pageId = page.ID;
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, RoutePrefix, pageId);
            page = page.CloneForSerialization(true);
            return RestClient.PutRequest<AssetHandbookPage, InfoDataEntity<AssetHandbookPage>>(routePrefixId, page);
        }

        public InfoMultipleDataEntity<AssetHandbookPageSummary> GetPages(Guid handbookID)
        {
            var routePrefixHandbookPages = string.Format(CultureInfo.InvariantCulture, "/hub/v1/handbooks/{0}/pages", handbookID);
            return RestClient.GetInfoMultipleDataRequest<AssetHandbookPageSummary>(routePrefixHandbookPages);
        }

        public InfoDataEntity<AssetHandbookPage> GetPage(Guid pageID)
        {
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, RoutePrefix, pageID);
            return RestClient.GetInfoDataRequest<AssetHandbookPage>(routePrefixId);
        }
    }
}
