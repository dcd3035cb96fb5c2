/*
 * Reads folders and their child elements, and creates entries inside a folder, all over the shared
 * RestClient. Creation first writes the folder ID onto the caller's entry. It then posts either
 * plain JSON or, when a complete document is attached, a multipart form that carries the
 * serialized entry plus the raw document bytes. Query arguments become a string through
 * QueryArguments.ToQueryString, which is appended directly after each route.
 */
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;


namespace Daldevel.Hub.Interoperability.Api
{
    public class FolderApi
    {
        private const string RoutePrefix = "/hub/v1/folders/{0}";

        private RestClient RestClient { get; set; }

        public FolderApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }


        public InfoDataEntity<AssetEntry> CreateEntry(Guid folderID, AssetEntry entry, CreateEntryQueryArguments args = null)
        {

            if (entry == null) throw new ArgumentNullException(nameof(entry));

            var queryArgs = QueryArguments.ToQueryString(args);
            var createEntry = string.Format(CultureInfo.InvariantCulture, "/hub/v1/folders/{0}/child-entries{1}", folderID, queryArgs);
            // This assignment changes the caller's object, and it happens before
            // CloneForSerialization so that the serialized value already carries the parent folder
            // ID.
            entry.ParentFolderID = folderID;
            var entryToSave = entry.CloneForSerialization(false);
            // Plain JSON is sent unless the document has non-empty content, a media type and a
            // filename. If any one is missing (for example, bytes present but Filename empty),
            // only the entry is posted and the document is left out of the request.
            if (entry.DocumentWithContent == null || (entry.DocumentWithContent != null && (entry.DocumentWithContent.Content == null || entry.DocumentWithContent.Content.Length == 0 || String.IsNullOrEmpty(entry.DocumentWithContent.MediaType) || String.IsNullOrEmpty(entry.DocumentWithContent.Filename))))
            {
                return RestClient.PostRequest<AssetEntry, InfoDataEntity<AssetEntry>>(createEntry, entryToSave);
            }
            else
            {
                
                var jsonContent = RestClient.SerializeObject(entryToSave);

                // The bytes come from the original entry's DocumentWithContent, while the "entry"
                // part holds the JSON of the cloned value.
                var byteArrayContent = new ByteArrayContent(entry.DocumentWithContent.Content);
                // MediaTypeHeaderValue throws FormatException when MediaType is not a valid media
                // type string, so the request is never sent.
                byteArrayContent.Headers.ContentType = new MediaTypeHeaderValue(entry.DocumentWithContent.MediaType);

                var content = new MultipartFormDataContent
                        {
                            { new StringContent(jsonContent, System.Text.Encoding.UTF8, "application/json"), "entry" },
                            { byteArrayContent, "document-content", entry.DocumentWithContent.Filename }
                        };

                return RestClient.PostRequest<InfoDataEntity<AssetEntry>>(createEntry, content);
            }
        }

        public InfoDataEntity<AssetFolder> Get(Guid folderID, GetFolderQueryArguments args = null)
        {
            var queryArgs = QueryArguments.ToQueryString(args);
            var routePrefixId = string.Format(CultureInfo.InvariantCulture, "/hub/v1/folders/{0}{1}", folderID, queryArgs);
            return RestClient.GetInfoDataRequest<AssetFolder>(routePrefixId);
        }

        public InfoMultipleDataEntity<AssetElementSummary> GetChildElements(Guid folderID, GetChildElementsQueryArguments args = null)
        {
            var queryArgs = QueryArguments.ToQueryString(args);
            var getChildElements = string.Format(CultureInfo.InvariantCulture, "/hub/v1/folders/{0}/child-elements{1}", folderID, queryArgs);
            return RestClient.GetInfoMultipleDataRequest<AssetElementSummary>(getChildElements);
        }
    }
}
