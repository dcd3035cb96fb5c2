using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Newtonsoft.Json.Linq;
using PassMan.Client.ServiceModels;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Client of Pleasant Password Server's REST API (v5): OAuth2 password sign-in (/OAuth2/Token), the folder tree
    /// (/api/v5/rest/folders), an entry (/api/v5/rest/entries/{id}) and its password (.../password).
    /// </summary>
    public class PleasantPasswordServerReader : IDisposable
    {
        private readonly string password;
        private readonly string userName;
        private string accessToken;

        public PleasantPasswordServerReader(CredentialsConnection credentials)
        {
            var useAccountHost = credentials?.UseMyAccountSettingsForHost == true;
            var useAccount = credentials?.UseMyAccountSettings == true;
            // The account settings are read only when one of the two flags is set, and the lines
            // below dereference them only under the same flag. The host (URL, port) and the
            // account (user name, password) each come from the account settings or from the entry
            // independently.
            var settings = useAccountHost || useAccount ? DataSourceService.UserSettings : null;
            var webUrl = useAccountHost ? settings.PleasantPasswordServerWebUrl : credentials?.PleasantPasswordServerWebUrl;
            // The ?? binds tighter than ?:, so only the entry branch falls back to 0 when there
            // are no credentials. A port of 0 or less leaves the URL's own port.
            var port = useAccountHost ? settings.PleasantPasswordServerPort : credentials?.PleasantPasswordServerPort ?? 0;
            this.userName = useAccount ? settings.PleasantPasswordServerUserName : credentials?.PleasantPasswordServerUserName;
            this.password = useAccount ? settings.PleasantPasswordServerPassword : credentials?.PleasantPasswordServerPassword;
            // This is null when the URL is empty or invalid. Every later call then fails in SignIn
            // and sets LastError.
            this.Uri = BuildUri(webUrl, (int)port);
        }

        /// <summary>The error of the last call that failed; null after a successful one.</summary>
        public Exception LastError { get; private set; }

        /// <summary>The server's address; null when no URL is set.</summary>
        public Uri Uri { get; }

        public void Dispose()
        {
            this.accessToken = null;
        }

        public SCredential GetCredential(string credentialID)
        {
            // Escaping keeps an ID containing '/' or '?' inside one path segment.
            var json = this.Get("api/v5/rest/entries/" + Uri.EscapeDataString(credentialID ?? string.Empty)) as JObject;
            return json?.ToObject<SCredential>();
        }

        public string GetCredentialPassword(string credentialID)
        {
            var json = this.Get("api/v5/rest/entries/" + Uri.EscapeDataString(credentialID ?? string.Empty) + "/password");
            // A JSON string comes back without its quotes. Any other token type is returned as its
            // JSON text.
            return json == null ? null : (json.Type == JTokenType.String ? (string)json : json.ToString());
        }

        /// <summary>The root folder with its sub-folders and entries; null when the server cannot be read.</summary>
        public SCredentialGroup GetDatabaseHierarchy()
        {
            var json = this.Get("api/v5/rest/folders") as JObject;
            return json?.ToObject<SCredentialGroup>();
        }

        /// <summary>Signs in with the settings' user name and password; false (see LastError) when refused.</summary>
        public bool Validate()
        {
            // Dropping the held token forces a new sign-in, so the current settings are really
            // checked.
            this.accessToken = null;
            return this.SignIn();
        }

        private static Uri BuildUri(string webUrl, int port)
        {
            if (string.IsNullOrWhiteSpace(webUrl))
            {
                return null;
            }

            var url = webUrl.Trim();
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }

            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            var builder = new UriBuilder(uri);
            if (!builder.Path.EndsWith("/", StringComparison.Ordinal))
            {
                builder.Path += "/";
            }
            // The setting's port applies only when the URL carries the scheme's default port (none
            // written, or 443 for https). Any other port written in the URL wins.
            if (port > 0 && uri.IsDefaultPort)
            {
                builder.Port = port;
            }

            return builder.Uri;
        }

        private JToken Get(string path)
        {
            // The first call signs in. The token is then reused by every later call until Validate
            // or Dispose clears it.
            if (this.accessToken == null && !this.SignIn())
            {
                return null;
            }

            try
            {
                var request = (HttpWebRequest)WebRequest.Create(new Uri(this.Uri, path));
                request.Method = "GET";
                request.Accept = "application/json";
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + this.accessToken;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    // This is cleared on a successful response. A JSON parse error below sets it
                    // again.
                    this.LastError = null;
                    var text = reader.ReadToEnd();
                    // An empty body returns null, as a failure does, but LastError stays null.
                    // Callers tell the two apart by LastError.
                    return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
                }
            }
            catch (Exception ex) when (ex is WebException || ex is Newtonsoft.Json.JsonException)
            {
                this.LastError = ex;
                return null;
            }
        }

        private bool SignIn()
        {
            // Without a URL no request is made.
            if (this.Uri == null)
            {
                this.LastError = new InvalidOperationException("The Pleasant Password Server URL is not set.");
                return false;
            }

            try
            {
                // Values are escaped so that '&' or '=' in a password cannot split the form
                // fields.
                var form = new List<string>
                {
                    "grant_type=password",
                    "username=" + System.Uri.EscapeDataString(this.userName ?? string.Empty),
                    "password=" + System.Uri.EscapeDataString(this.password ?? string.Empty),
                };
                var body = Encoding.UTF8.GetBytes(string.Join("&", form));
                var request = (HttpWebRequest)WebRequest.Create(new Uri(this.Uri, "OAuth2/Token"));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The length must be set before GetRequestStream opens the body.
                request.ContentLength = body.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    // A missing "access_token" casts to null, which is reported below as a
                    // refusal.
                    this.accessToken = (string)JObject.Parse(reader.ReadToEnd())["access_token"];
                }

                this.LastError = this.accessToken == null ? new InvalidOperationException("Pleasant Password Server gave no access token.") : null;
                return this.accessToken != null;
            }
            catch (Exception ex) when (ex is WebException || ex is Newtonsoft.Json.JsonException)
            {
                this.LastError = ex;
                return false;
            }
        }
    }
}
