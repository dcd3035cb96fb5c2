using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace Daldevel.Hub.Clients
{
    /// <summary>
    /// Vault, entry, attachment, handbook, template, user and history calls of the Hub REST API (routes under
    /// api/). Errors come back as <see cref="ApiException"/> with the server's status code and body.
    /// </summary>
    public partial class HubClient
    {
        /// <summary>
        /// PreLogin and Login post no body. PreLogin returns only the parsed result; Login returns
        /// the whole response with its status code.
        /// </summary>
        public AuthenticationResult PreLogin() => Send<AuthenticationResult>(HttpMethod.Post, "authentication/pre-login", null).Result;

        public HubResponse<object> Login() => Send<object>(HttpMethod.Post, "authentication/login", null);

        public AuthenticatedUser GetCurrentUser() => Send<AuthenticatedUser>(HttpMethod.Get, "me", null).Result;

        public ICollection<User> GetUsers() => GetList<User>("users");

        public ICollection<UserHistory> GetUsersHistory() => GetList<UserHistory>("users/history");

        public ICollection<Group> GetGroups() => GetList<Group>("groups");

        public SystemSettings GetSystemSettings() => Send<SystemSettings>(HttpMethod.Get, "system-settings", null).Result;

        public ICollection<PasswordTemplate> GetPasswordTemplates() => GetList<PasswordTemplate>("password-templates");

        public ICollection<Vault> GetVaults() => GetList<Vault>("vaults");

        public Vault GetVault(Guid vaultId) => Send<Vault>(HttpMethod.Get, $"vaults/{vaultId}", null).Result;

        public ICollection<Entry> GetEntries(Guid vaultId) => GetList<Entry>($"vaults/{vaultId}/entries");

        public Entry GetEntry(Guid vaultId, Guid entryId) => Send<Entry>(HttpMethod.Get, EntryRoute(vaultId, entryId), null).Result;

        public HubResponse<object> PutEntry(Guid vaultId, Guid entryId, Entry entry) => Send<object>(HttpMethod.Put, EntryRoute(vaultId, entryId), entry);

        public HubResponse<object> DeleteEntry(Guid vaultId, Guid entryId) => Send<object>(HttpMethod.Delete, EntryRoute(vaultId, entryId), null);

        /// <summary>
        /// The version number goes into the route; the server restores that history version as the
        /// entry.
        /// </summary>
        public HubResponse<object> RestoreEntry(Guid vaultId, Guid entryId, int version) => Send<object>(HttpMethod.Post, EntryRoute(vaultId, entryId) + $"/history/{version}/restore", null);

        public EntryPasswordKey GetEntryPasswordKey(Guid vaultId, Guid entryId) => Send<EntryPasswordKey>(HttpMethod.Get, EntryRoute(vaultId, entryId) + "/password-key", null).Result;

        public EntrySensitiveKey GetEntrySensitiveKey(Guid vaultId, Guid entryId) => Send<EntrySensitiveKey>(HttpMethod.Get, EntryRoute(vaultId, entryId) + "/sensitive-key", null).Result;

        public ICollection<Entry> GetEntryHistory(Guid vaultId, Guid entryId) => GetList<Entry>(EntryRoute(vaultId, entryId) + "/history");

        public Entry GetEntryHistoryVersion(Guid vaultId, Guid entryId, int version) => Send<Entry>(HttpMethod.Get, EntryRoute(vaultId, entryId) + $"/history/{version}", null).Result;

        public EntryPasswordKey GetEntryHistoryPasswordKey(Guid vaultId, Guid entryId, int version) =>
            Send<EntryPasswordKey>(HttpMethod.Get, EntryRoute(vaultId, entryId) + $"/history/{version}/password-key", null).Result;

        public EntrySensitiveKey GetEntryHistorySensitiveKey(Guid vaultId, Guid entryId, int version) =>
            Send<EntrySensitiveKey>(HttpMethod.Get, EntryRoute(vaultId, entryId) + $"/history/{version}/sensitive-key", null).Result;

        /// <summary>Deletes an entry's history but its last version.</summary>
        public HubResponse<object> DeleteEntryHistory(Guid vaultId, Guid entryId) => Send<object>(HttpMethod.Delete, EntryRoute(vaultId, entryId) + "/history", null);

        public ICollection<Log> GetEntryLogs(Guid vaultId, Guid entryId) => GetList<Log>(EntryRoute(vaultId, entryId) + "/logs");

        public ICollection<Attachment> GetAttachments(Guid vaultId, Guid entryId) => GetList<Attachment>(EntryRoute(vaultId, entryId) + "/attachments");

        public EntryPasswordKey GetAttachmentPasswordKey(Guid vaultId, Guid entryId, Guid attachmentId) =>
            Send<EntryPasswordKey>(HttpMethod.Get, EntryRoute(vaultId, entryId) + $"/attachments/{attachmentId}/password-key", null).Result;

        /// <summary>Downloads an attachment's (encrypted) content; its "data-key" header holds the content key.</summary>
        public FileResponse GetAttachmentFile(Guid vaultId, Guid entryId, Guid attachmentId)
        {
            // This call does not go through Send because the body must stay a stream and the
            // headers must reach the caller. The route is still joined to BaseUrl.
            var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + EntryRoute(vaultId, entryId) + $"/attachments/{attachmentId}/file");
            HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult();
            // Headers are read before the status check, so a refusal also carries them.
            IReadOnlyDictionary<string, IEnumerable<string>> headers = ReadHeaders(response);
            if (!response.IsSuccessStatusCode)
            {
                // When there is no content, the exception's body is null.
                string body = response.Content?.ReadAsStringAsync().GetAwaiter().GetResult();
                throw new ApiException("The Hub refused the download.", (int)response.StatusCode, body, headers, null);
            }

            // The response is not disposed here: disposing it would close the stream handed to
            // FileResponse.
            Stream stream = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            return new FileResponse((int)response.StatusCode, headers, stream);
        }

        /// <summary>Saves an attachment: its description (JSON) and its encrypted content in one multipart request.</summary>
        public HubResponse<object> PutAttachment(Guid vaultId, Guid entryId, Guid attachmentId, Attachment attachment, byte[] data)
        {
            // A null data sends an empty file part, and a missing filename falls back to "file". A
            // null attachment is serialized as JSON null.
            var content = new MultipartFormDataContent
            {
                { new StringContent(JsonConvert.SerializeObject(attachment), Encoding.UTF8, "application/json"), "attachment" },
                { new ByteArrayContent(data ?? new byte[0]), "file", attachment?.Metadata?.Filename ?? "file" },
            };

            var request = new HttpRequestMessage(HttpMethod.Put, BaseUrl + EntryRoute(vaultId, entryId) + $"/attachments/{attachmentId}") { Content = content };
            // Read disposes the response and throws ApiException on any non-success status.
            return Read<object>(httpClient.SendAsync(request).GetAwaiter().GetResult());
        }

        public HubResponse<object> DeleteAttachment(Guid vaultId, Guid entryId, Guid attachmentId) =>
            Send<object>(HttpMethod.Delete, EntryRoute(vaultId, entryId) + $"/attachments/{attachmentId}", null);

        public ICollection<HandbookPage> GetHandbookPages(Guid vaultId, Guid entryId) => GetList<HandbookPage>(EntryRoute(vaultId, entryId) + "/handbook-pages");

        public ICollection<HandbookPage> GetHandbookPageHistories(Guid vaultId, Guid entryId, Guid pageId) =>
            GetList<HandbookPage>(EntryRoute(vaultId, entryId) + $"/handbook-pages/{pageId}/history");

        public HubResponse<object> PutHandbookPage(Guid vaultId, Guid entryId, Guid pageId, HandbookPage page) =>
            Send<object>(HttpMethod.Put, EntryRoute(vaultId, entryId) + $"/handbook-pages/{pageId}", page);

        public HubResponse<object> DeleteHandbookPage(Guid vaultId, Guid entryId, Guid pageId) =>
            Send<object>(HttpMethod.Delete, EntryRoute(vaultId, entryId) + $"/handbook-pages/{pageId}", null);

        public HubResponse<object> DeleteHandbookPageHistory(Guid vaultId, Guid entryId, Guid pageId, int version) =>
            Send<object>(HttpMethod.Delete, EntryRoute(vaultId, entryId) + $"/handbook-pages/{pageId}/history/{version}", null);

        public ICollection<EntryTemplate> GetEntryTemplates() => GetList<EntryTemplate>("entry-templates");

        public HubResponse<object> PutEntryTemplate(Guid templateId, EntryTemplate template) => Send<object>(HttpMethod.Put, $"entry-templates/{templateId}", template);

        public HubResponse<object> DeleteEntryTemplate(Guid templateId) => Send<object>(HttpMethod.Delete, $"entry-templates/{templateId}", null);

        public ICollection<RecentEntry> GetUserRecentEntries(Guid userId) => GetList<RecentEntry>($"users/{userId}/recent-entries");

        public HubResponse<object> PutUserRecentEntries(Guid userId, RecentEntry recentEntry) => Send<object>(HttpMethod.Put, $"users/{userId}/recent-entries", recentEntry);

        public HubResponse<object> DeleteUserRecentEntries(Guid userId) => Send<object>(HttpMethod.Delete, $"users/{userId}/recent-entries", null);

        private static string EntryRoute(Guid vaultId, Guid entryId) => $"vaults/{vaultId}/entries/{entryId}";

        /// <summary>
        /// Response and content headers are merged into one case-insensitive map. A content header
        /// of the same name replaces a response header. For example, Content-Type, which lives
        /// among the content headers, is found as "content-type".
        /// </summary>
        private static IReadOnlyDictionary<string, IEnumerable<string>> ReadHeaders(HttpResponseMessage response)
        {
            var headers = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
            {
                headers[header.Key] = header.Value;
            }

            if (response.Content != null)
            {
                foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                {
                    headers[header.Key] = header.Value;
                }
            }

            return headers;
        }

        private ICollection<T> GetList<T>(string route)
        {
            // An empty body gives an empty list, never null.
            return Send<List<T>>(HttpMethod.Get, route, null).Result ?? new List<T>();
        }

        private HubResponse<T> Read<T>(HttpResponseMessage response)
        {
            using (response)
            {
                // The body is read before the status check, so an error carries the server's text.
                string text = response.Content == null ? null : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw new ApiException("The Hub answered with an error.", (int)response.StatusCode, text, ReadHeaders(response), null);
                }

                return new HubResponse<T>
                {
                    StatusCode = (int)response.StatusCode,
                    Result = string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text),
                };
            }
        }

        private HubResponse<T> Send<T>(HttpMethod method, string route, object body)
        {
            // BaseUrl and the route are joined by plain concatenation, so BaseUrl must end with a
            // slash for routes like "vaults".
            var request = new HttpRequestMessage(method, BaseUrl + route);
            if (body != null)
            {
                // A null body sends no content; any other body is sent as UTF-8 JSON.
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            // Blocks the calling thread until the whole answer has been read.
            return Read<T>(httpClient.SendAsync(request).GetAwaiter().GetResult());
        }
    }
}
