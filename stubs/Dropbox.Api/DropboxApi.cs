// Stands in for the Dropbox .NET SDK (Dropbox.Api, not served by NuGet for this build): the OAuth 2 authorize URL and
// token fragment of the implicit flow, and the client's calls of the Dropbox HTTP API v2 that the program makes
// (users/get_current_account, files/download, files/upload).
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Token = 0,
        Code = 1,
    }

    /// <summary>What the authorize page hands back in the redirect URI's fragment.</summary>
    public class OAuth2Response
    {
        public OAuth2Response(string accessToken, string uid, string state)
        {
            this.AccessToken = accessToken;
            this.Uid = uid;
            this.State = state;
        }

        public string AccessToken { get; }

        public string State { get; }

        public string Uid { get; }
    }

    public static class DropboxOAuth2Helper
    {
        private const string AuthorizeUrl = "https://www.dropbox.com/oauth2/authorize";

        public static Uri GetAuthorizeUri(OAuthResponseType responseType, string clientId, Uri redirectUri, string state)
        {
            string query = "response_type=" + (responseType == OAuthResponseType.Token ? "token" : "code")
                + "&client_id=" + Uri.EscapeDataString(clientId ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri?.ToString() ?? string.Empty)
                + "&state=" + Uri.EscapeDataString(state ?? string.Empty);
            return new Uri(AuthorizeUrl + "?" + query);
        }

        /// <summary>Reads the token, account id and state from the fragment of the redirect URI; throws when the page reported an error.</summary>
        public static OAuth2Response ParseTokenFragment(Uri redirectedUri)
        {
            string fragment = redirectedUri?.Fragment ?? string.Empty;
            var values = HttpUtility.ParseQueryString(fragment.TrimStart('#'));
            if (!string.IsNullOrEmpty(values["error"]))
            {
                throw new ArgumentException(values["error_description"] ?? values["error"], nameof(redirectedUri));
            }

            if (string.IsNullOrEmpty(values["access_token"]))
            {
                throw new ArgumentException("The redirect URI holds no access token.", nameof(redirectedUri));
            }

            return new OAuth2Response(values["access_token"], values["uid"] ?? values["account_id"], values["state"]);
        }
    }

    /// <summary>A client of the Dropbox HTTP API signed in with an access token.</summary>
    public class DropboxClient : IDisposable
    {
        private readonly HttpClient http;

        public DropboxClient(string accessToken)
        {
            this.http = new HttpClient { BaseAddress = new Uri("https://api.dropboxapi.com/2/") };
            this.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken ?? string.Empty);
            this.Users = new Users.UsersUserRoutes(this);
            this.Files = new Files.FilesUserRoutes(this);
        }

        public Files.FilesUserRoutes Files { get; }

        public Users.UsersUserRoutes Users { get; }

        public void Dispose()
        {
            this.http.Dispose();
        }

        /// <summary>
        /// A failed call throws HttpRequestException carrying the route, the status code and the
        /// response body, where the Dropbox SDK throws its own exception types such as ApiException
        /// or AuthException. On success the caller owns the returned response and must dispose it,
        /// as DownloadResponse and UploadAsync do.
        /// </summary>
        internal async Task<HttpResponseMessage> ContentAsync(string route, string argument, HttpContent body)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "https://content.dropboxapi.com/2/" + route) { Content = body ?? new ByteArrayContent(new byte[0]) };
            request.Headers.Add("Dropbox-API-Arg", argument);
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            HttpResponseMessage response = await this.http.SendAsync(request).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                string error = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                response.Dispose();
                throw new HttpRequestException(string.Format("Dropbox {0}: {1} {2}", route, (int)response.StatusCode, error));
            }

            return response;
        }

        /// <summary>
        /// Fails the same way as ContentAsync. It serves only routes without arguments, since the
        /// body sent is always the JSON literal null.
        /// </summary>
        internal async Task<JObject> RpcAsync(string route)
        {
            using (var content = new StringContent("null", System.Text.Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await this.http.PostAsync(route, content).ConfigureAwait(false))
            {
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("Dropbox {0}: {1} {2}", route, (int)response.StatusCode, body));
                }

                return JObject.Parse(body);
            }
        }
    }
}

namespace Dropbox.Api.Users
{
    /// <summary>The signed-in account.</summary>
    public class FullAccount
    {
        public string AccountId { get; set; }

        public string Email { get; set; }
    }

    public class UsersUserRoutes
    {
        private readonly DropboxClient client;

        internal UsersUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        public async Task<FullAccount> GetCurrentAccountAsync()
        {
            JObject account = await this.client.RpcAsync("users/get_current_account").ConfigureAwait(false);
            return new FullAccount { AccountId = (string)account["account_id"], Email = (string)account["email"] };
        }
    }
}

namespace Dropbox.Api.Files
{
    public sealed class WriteMode
    {
        private WriteMode(string tag)
        {
            this.Tag = tag;
        }

        internal string Tag { get; }

        public static class Overwrite
        {
            public static readonly WriteMode Instance = new WriteMode("overwrite");
        }

        public static class Add
        {
            public static readonly WriteMode Instance = new WriteMode("add");
        }
    }

    /// <summary>A downloaded file.</summary>
    public sealed class DownloadResponse : IDisposable
    {
        private readonly HttpResponseMessage response;

        internal DownloadResponse(HttpResponseMessage response)
        {
            this.response = response;
        }

        public void Dispose()
        {
            this.response.Dispose();
        }

        public Task<string> GetContentAsStringAsync()
        {
            return this.response.Content.ReadAsStringAsync();
        }
    }

    public class FilesUserRoutes
    {
        private readonly DropboxClient client;

        internal FilesUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Gives the file's content only, whereas the SDK's download response also carries the
        /// file's metadata.
        /// </summary>
        public async Task<DownloadResponse> DownloadAsync(string path)
        {
            string argument = new JObject { ["path"] = path }.ToString(Newtonsoft.Json.Formatting.None);
            return new DownloadResponse(await this.client.ContentAsync("files/download", argument, null).ConfigureAwait(false));
        }

        /// <summary>
        /// Returns nothing, unlike the SDK's UploadAsync, which gives the uploaded file's
        /// FileMetadata. The mode is required here, so a null mode throws NullReferenceException,
        /// whereas the SDK's mode is optional.
        /// </summary>
        public async Task UploadAsync(string path, WriteMode mode, System.IO.Stream body)
        {
            string argument = new JObject { ["path"] = path, ["mode"] = mode.Tag }.ToString(Newtonsoft.Json.Formatting.None);
            using (HttpResponseMessage response = await this.client.ContentAsync("files/upload", argument, new StreamContent(body)).ConfigureAwait(false))
            {
            }
        }
    }
}
