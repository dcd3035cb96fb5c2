/*
 * Wraps a JSON REST API in blocking calls made over the supplied HttpClient. Each public method
 * maps one HTTP verb and route onto Send or Status, and both of these go through Call. Call builds
 * the URL from BaseUrl, sends any body as JSON and throws HubPersonalApiException on a non-success
 * status. Send deserializes the reply into the requested type, while Status keeps only the status
 * code. BaseUrl is the only shared state and should be set before the first call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Daldevel.HubPersonal.Clients
{
    /// <summary>
    /// Client of the Hub Personal REST API (routes under api/ at <see cref="BaseUrl"/>). The HttpClient it is given
    /// carries the authentication (HubPersonalClientDelegate). Errors come back as <see cref="HubPersonalApiException"/>.
    /// </summary>
    public class HubPersonalClient
    {
        /// <summary>
        /// Used for every request; this class never disposes it.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Stays empty until BaseUrl is set, so earlier calls send request URIs that are only
        /// "/api/route".
        /// </summary>
        private string baseUrl = string.Empty;

        public HubPersonalClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public string BaseUrl
        {
            get => baseUrl;
            // Null becomes empty, and every trailing slash is trimmed so Call's "/api/" join never
            // doubles it: "x//" becomes "x", and the user route becomes "x/api/user".
            set => baseUrl = (value ?? string.Empty).TrimEnd('/');
        }

        public User GetUser() => Send<User>(HttpMethod.Get, "user", null);

        /// <summary>
        /// Null from Send (empty reply body or JSON null) is replaced by an empty list, so list
        /// methods never return null.
        /// </summary>
        public IEnumerable<Entry> GetEntries() => Send<List<Entry>>(HttpMethod.Get, "entries", null) ?? new List<Entry>();

        public HubPersonalApiResult SaveEntry(SaveEntriesRequest request) => Status(HttpMethod.Put, "entries", request);

        /// <summary>
        /// The Guid is interpolated in its default hyphenated 36-character form.
        /// </summary>
        public HubPersonalApiResult DeleteEntry(Guid entryId) => Status(HttpMethod.Delete, $"entries/{entryId}", null);

        /// <summary>Moves an entry to the deleted entries (it can be restored).</summary>
        public HubPersonalApiResult SafeDeleteEntry(Guid entryId) => Status(HttpMethod.Post, $"entries/{entryId}/safe-delete", null);

        public HubPersonalApiResult RestoreEntry(SaveEntriesRequest request) => Status(HttpMethod.Post, "entries/restore", request);

        public IEnumerable<Entry> GetDeletedEntries() => Send<List<Entry>>(HttpMethod.Get, "entries/deleted", null) ?? new List<Entry>();

        public HubPersonalApiResult ClearDeletedEntries() => Status(HttpMethod.Delete, "entries/deleted", null);

        /// <summary>
        /// The before filter is built by Date so the timestamp survives the query string.
        /// </summary>
        public HubPersonalApiResult ClearDeletedEntriesBeforeDate(DateTime dateUtc) => Status(HttpMethod.Delete, "entries/deleted?before=" + Date(dateUtc), null);

        public IEnumerable<EntryHistory> GetEntryHistory(Guid entryId) => Send<List<EntryHistory>>(HttpMethod.Get, $"entries/{entryId}/history", null) ?? new List<EntryHistory>();

        public EntryHistory GetEntryHistoryItem(Guid entryId, Guid historyId) => Send<EntryHistory>(HttpMethod.Get, $"entries/{entryId}/history/{historyId}", null);

        public HubPersonalApiResult DeleteEntryHistory(Guid entryId, Guid historyId) => Status(HttpMethod.Delete, $"entries/{entryId}/history/{historyId}", null);

        public HubPersonalApiResult ClearEntryHistoryBefore(DateTime dateUtc) => Status(HttpMethod.Delete, "entries/history?before=" + Date(dateUtc), null);

        public IEnumerable<GetAttachmentResponse> GetEntryAttachments(Guid entryId) =>
            Send<List<GetAttachmentResponse>>(HttpMethod.Get, $"entries/{entryId}/attachments", null) ?? new List<GetAttachmentResponse>();

        public GetAttachmentResponse DownloadAttachment(Guid attachmentId) => Send<GetAttachmentResponse>(HttpMethod.Get, $"attachments/{attachmentId}", null);

        /// <summary>
        /// The route takes its id from the request, so a null request throws before anything is
        /// sent.
        /// </summary>
        public HubPersonalApiResult UploadAttachment(UpdateAttachmentRequest request) => Status(HttpMethod.Put, $"attachments/{request.AttachmentId}", request);

        public HubPersonalApiResult DeleteAttachment(Guid entryId, Guid attachmentId) => Status(HttpMethod.Delete, $"entries/{entryId}/attachments/{attachmentId}", null);

        public FavoriteEntry GetFavorites() => Send<FavoriteEntry>(HttpMethod.Get, "favorites", null);

        public HubPersonalApiResult SaveFavorites(FavoriteEntry favorites) => Status(HttpMethod.Put, "favorites", favorites);

        public IEnumerable<RecentlyUsedEntry> GetRecentlyUsedEntries() => Send<List<RecentlyUsedEntry>>(HttpMethod.Get, "recently-used", null) ?? new List<RecentlyUsedEntry>();

        public HubPersonalApiResult AddRecentlyUsed(Guid entryId) => Status(HttpMethod.Post, $"recently-used/{entryId}", null);

        public HubPersonalApiResult ClearRecentlyUsedEntries() => Status(HttpMethod.Delete, "recently-used", null);

        /// <summary>
        /// Converts to UTC (Local and Unspecified kinds are shifted as local time), formats as
        /// round-trip ISO 8601 ending in Z, then escapes characters such as ':' for use in a query.
        /// </summary>
        private static string Date(DateTime dateUtc) => Uri.EscapeDataString(dateUtc.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));

        private HubPersonalApiResult Status(HttpMethod method, string route, object body)
        {
            // Call throws on any non-success status, so StatusCode is always in the 200–299 range
            // here.
            return new HubPersonalApiResult { StatusCode = Call(method, route, body, out _) };
        }

        private T Send<T>(HttpMethod method, string route, object body)
        {
            Call(method, route, body, out string text);
            // A null, empty or whitespace body yields default(T), which is null for the model
            // classes; malformed JSON throws from the deserializer.
            return string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
        }

        private int Call(HttpMethod method, string route, object body, out string text)
        {
            var request = new HttpRequestMessage(method, BaseUrl + "/api/" + route);
            if (body != null)
            {
                // The body is serialized with default Newtonsoft settings and sent as UTF-8 JSON;
                // a null body sends no content at all.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            // GetAwaiter().GetResult() blocks the calling thread and rethrows failures unwrapped
            // rather than as AggregateException.
            using (HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult())
            {
                // The body is read before the status check so that an error reply's text reaches
                // the exception.
                text = response.Content == null ? null : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    // Headers and the inner exception are always passed as null here.
                    throw new HubPersonalApiException("Hub Personal answered with an error.", (int)response.StatusCode, text, null, null);
                }

                return (int)response.StatusCode;
            }
        }
    }
}
