// Stands in for the Dropbox .NET SDK (Dropbox.Api, not served by NuGet for this build): the OAuth 2 authorize URL and
// token fragment of the implicit flow, and the client's users/get_current_account call of the Dropbox HTTP API v2.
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
        }

        public Users.UsersUserRoutes Users { get; }

        public void Dispose()
        {
            this.http.Dispose();
        }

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
