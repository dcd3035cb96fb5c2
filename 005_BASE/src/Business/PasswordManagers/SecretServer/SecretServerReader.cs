/*
 * Signs in to a Secret Server and reads secrets through its REST API. SecretServerReader only
 * creates a SecretServerProxy and disposes it. The proxy's constructor points an HttpClient at the
 * entry's web URL and signs in at once, asking for the password and, if set, a RADIUS code. It
 * stores the bearer token as the client's default Authorization header. Every later read goes
 * through GetJson, which sends nothing while that header is missing, so after a failed sign-in
 * each lookup yields null, an empty value or an error text. Lists come from GetRecords, which
 * pages through results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Daldevel.RemoteDesktopManager.Business.SecretServer;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Opens a Secret Server for a Secret Server credential entry: asks the user's password, signs in through the
    /// server's REST API (oauth2/token) and hands out the session as <see cref="Proxy"/>.
    /// </summary>
    public class SecretServerReader : IDisposable
    {
        /// <summary>
        /// Creating the reader signs in at once and shows the password prompt, so check
        /// Proxy.IsConnected before reading secrets.
        /// </summary>
        public SecretServerReader(CredentialsConnection credential)
        {
            this.Proxy = new SecretServerProxy(credential);
        }

        public SecretServerProxy Proxy { get; }

        public void Dispose()
        {
            // Disposing the reader disposes the proxy and its HTTP client, so the proxy cannot be
            // used afterwards.
            this.Proxy.Dispose();
        }
    }

    /// <summary>A signed-in session of the Secret Server REST API (api/v1): secrets, their names, templates and credentials.</summary>
    public class SecretServerProxy : IDisposable
    {
        /// <summary>
        /// The take value of each page request; skip then advances by the count the server actually
        /// returned.
        /// </summary>
        private const int PageSize = 500;

        private readonly CredentialsConnection credential;
        private readonly HttpClient http;

        public SecretServerProxy(CredentialsConnection credential)
        {
            this.credential = credential ?? throw new ArgumentNullException(nameof(credential));
            // A request that runs past the timeout ends in TaskCanceledException, which GetJson
            // and SignIn catch.
            this.http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

            // A URL without a scheme is given https.
            string url = credential.SecretServerWebUrl ?? string.Empty;
            if (!url.Contains("://"))
            {
                url = "https://" + url;
            }

            this.http.BaseAddress = new Uri(url.TrimEnd('/') + "/");
            // Sign-in happens only here and its result is fixed; when it fails, every later call
            // stays unauthenticated.
            this.IsConnected = this.SignIn();
        }

        public bool IsConnected { get; }

        public void Dispose()
        {
            this.http.Dispose();
        }

        /// <summary>The user name, domain, password (or private key) of the secret, read from the fields the entry names.</summary>
        public SecretServerGetCredentialsResult GetCredentials(string secretId)
        {
            var result = new SecretServerGetCredentialsResult();
            JObject secret = this.GetSecret(secretId, out string error);
            if (secret == null)
            {
                result.ErrorMessage = error;
                return result;
            }

            // In private key mode the field names come from the private-key-mode settings; an
            // empty setting falls back to the default slugs passed after it.
            bool privateKeyMode = this.credential.SecretServerCredentialMode == SecretServerCredentialMode.PrivateKey;
            result.Username = FieldValue(secret, privateKeyMode ? this.credential.SecretServerPrivateKeyModeUsername : this.credential.SecretServerUsernameField, "username");
            // The defaults are tried in order, so "domain" wins over "machine", and "machine" over
            // "server".
            result.Domain = FieldValue(secret, privateKeyMode ? this.credential.SecretServerPrivateKeyModeDomain : this.credential.SecretServerDomainField, "domain", "machine", "server");
            result.Password = FieldValue(secret, privateKeyMode ? this.credential.SecretServerPrivateKeyModePassword : this.credential.SecretServerPasswordField, "password");

            if (privateKeyMode)
            {
                // The key file is fetched only when the secret has an item with the "private-key"
                // slug; otherwise it stays empty.
                result.PrivateKey = this.GetFileField(secretId, secret, "private-key");
                result.PrivateKeyPassword = FieldValue(secret, null, "private-key-passphrase", "passphrase");
            }

            // Domain is never null here because FieldValue returns an empty string when nothing
            // matches. For example, "srv01.corp.local" becomes "srv01".
            if (this.credential.SecretServerTrimMachineDomainAfterFirstDot && result.Domain.Contains("."))
            {
                result.Domain = result.Domain.Substring(0, result.Domain.IndexOf('.'));
            }

            return result;
        }

        /// <summary>Every secret the user can see, with the path of its folder ('/'-separated).</summary>
        public SecretServerEntry[] GetEntries()
        {
            // Maps folder id to folder path, preferring folderPath over folderName, with
            // backslashes turned into slashes.
            Dictionary<int, string> folders = this.GetRecords("api/v1/folders")
                .ToDictionary(f => (int?)f["id"] ?? 0, f => ((string)f["folderPath"] ?? (string)f["folderName"] ?? string.Empty).Replace('\\', '/'));

            return this.GetRecords("api/v1/secrets").Select(s =>
            {
                int folderId = (int?)s["folderId"] ?? 0;
                // A secret whose folder id is not in the map, including id 0, gets an empty folder
                // path.
                folders.TryGetValue(folderId, out string folderPath);
                return new SecretServerEntry((int?)s["id"] ?? 0, folderId, (string)s["name"] ?? string.Empty, (int?)s["secretTemplateId"] ?? 0, (string)s["secretTemplateName"] ?? string.Empty, folderPath ?? string.Empty);
            }).ToArray();
        }

        /// <summary>The id of the first secret whose name is the filter; empty when there is none.</summary>
        public string GetIDByName(string name)
        {
            // The server search only narrows the list. The first record whose name equals the
            // given name, ignoring case, is the one taken.
            JToken match = this.GetRecords("api/v1/secrets?filter.searchText=" + Uri.EscapeDataString(name ?? string.Empty))
                .FirstOrDefault(s => string.Equals((string)s["name"], name, StringComparison.OrdinalIgnoreCase));
            // A match without an id gives "0".
            return match == null ? string.Empty : ((int?)match["id"] ?? 0).ToString();
        }

        public string GetName(string secretId)
        {
            // The error text is discarded, so any failure reads as an empty name. GetTemplate and
            // IsSecretIdExists treat failures the same way.
            return (string)this.GetSecret(secretId, out _)?["name"] ?? string.Empty;
        }

        public string GetTemplate(string secretId)
        {
            return (string)this.GetSecret(secretId, out _)?["secretTemplateName"] ?? string.Empty;
        }

        public bool IsSecretIdExists(string secretId)
        {
            return this.GetSecret(secretId, out _) != null;
        }

        /// <summary>
        /// A preferred field replaces the defaults; it does not come before them. Each name is
        /// compared with an item's slug or fieldName, ignoring case, and the first name with a
        /// matching item wins, even when that item's value is empty. For example, with no preferred
        /// field and defaults "domain" and "machine", a secret that has only a "Machine" field
        /// returns that field's value.
        /// </summary>
        private static string FieldValue(JObject secret, string preferredField, params string[] defaults)
        {
            var items = secret["items"] as JArray ?? new JArray();
            IEnumerable<string> names = string.IsNullOrEmpty(preferredField) ? defaults : new[] { preferredField };
            foreach (string name in names)
            {
                JToken item = items.FirstOrDefault(i => string.Equals((string)i["slug"], name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals((string)i["fieldName"], name, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    return (string)item["itemValue"] ?? string.Empty;
                }
            }

            return string.Empty;
        }

        private string GetFileField(string secretId, JObject secret, string slug)
        {
            // Only slugs are checked here, not field names.
            bool hasField = (secret["items"] as JArray ?? new JArray()).Any(i => string.Equals((string)i["slug"], slug, StringComparison.OrdinalIgnoreCase));
            if (!hasField)
            {
                return string.Empty;
            }

            using (HttpResponseMessage response = this.http.GetAsync("api/v1/secrets/" + Uri.EscapeDataString(secretId) + "/fields/" + slug).GetAwaiter().GetResult())
            {
                // A failed status gives an empty string; the body of a successful response is
                // returned as read.
                return response.IsSuccessStatusCode ? response.Content.ReadAsStringAsync().GetAwaiter().GetResult() : string.Empty;
            }
        }

        /// <summary>
        /// Collects every page of a list endpoint. With 1200 records, it asks for skip 0, 500 and
        /// 1000; the third page holds 200 records and has hasNext false, so 1200 records are
        /// returned.
        /// </summary>
        private IEnumerable<JToken> GetRecords(string path)
        {
            var records = new List<JToken>();
            int skip = 0;
            while (true)
            {
                // Paths that already carry a query, such as the name search, need "&" instead of
                // "?".
                string separator = path.Contains("?") ? "&" : "?";
                JObject page = this.GetJson(path + separator + "take=" + PageSize + "&skip=" + skip, out _);
                var pageRecords = page?["records"] as JArray;
                if (pageRecords == null)
                {
                    // A failed or malformed page ends the loop and returns the records gathered so
                    // far.
                    return records;
                }

                records.AddRange(pageRecords);
                skip += pageRecords.Count;
                // An empty page also ends the loop, even if hasNext claims more.
                if (pageRecords.Count == 0 || !((bool?)page["hasNext"] ?? false))
                {
                    return records;
                }
            }
        }

        private JObject GetJson(string path, out string error)
        {
            error = null;
            // The Authorization header is set only by a successful SignIn.
            if (this.http.DefaultRequestHeaders.Authorization == null)
            {
                error = "Not signed in to Secret Server.";
                return null;
            }

            try
            {
                using (HttpResponseMessage response = this.http.GetAsync(path).GetAwaiter().GetResult())
                {
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        // The error reads as the status code and reason, for example "404 Not
                        // Found".
                        error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
                        return null;
                    }

                    return JObject.Parse(body);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is Newtonsoft.Json.JsonException || ex is System.Threading.Tasks.TaskCanceledException)
            {
                LogManager.LogSilentError(ex);
                error = ex.Message;
                return null;
            }
        }

        private JObject GetSecret(string secretId, out string error)
        {
            // An empty id is rejected before any request is sent.
            if (string.IsNullOrEmpty(secretId))
            {
                error = "No secret is chosen.";
                return null;
            }

            return this.GetJson("api/v1/secrets/" + Uri.EscapeDataString(secretId), out error);
        }

        private bool SignIn()
        {
            string title = string.IsNullOrEmpty(this.credential.SecretServerDomain)
                ? this.credential.SecretServerUsername
                : this.credential.SecretServerDomain + "\\" + this.credential.SecretServerUsername;
            string password = UIService.ShowLoginPassword("Secret Server - " + title);
            // A cancelled or empty prompt stops the sign-in without contacting the server.
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            // An OAuth2 password grant. The domain field is added only when one is configured.
            var form = new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", this.credential.SecretServerUsername ?? string.Empty },
                { "password", password },
            };

            if (!string.IsNullOrEmpty(this.credential.SecretServerDomain))
            {
                form["domain"] = this.credential.SecretServerDomain;
            }

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, "oauth2/token") { Content = new FormUrlEncodedContent(form) })
                {
                    if (this.credential.SecretServerUseRadiusPassword)
                    {
                        // The RADIUS code is asked for after the password and sent in the OTP
                        // header; an empty answer still sends the header, with an empty value.
                        string radius = UIService.ShowLoginPassword("Secret Server - RADIUS");
                        request.Headers.Add("OTP", radius ?? string.Empty);
                    }

                    using (HttpResponseMessage response = this.http.SendAsync(request).GetAwaiter().GetResult())
                    {
                        // The body is parsed before the status is checked, so the server's
                        // error_description or error can be shown. A body that is not JSON raises
                        // JsonException, which the catch below handles.
                        JObject token = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                        if (!response.IsSuccessStatusCode || token["access_token"] == null)
                        {
                            UIService.ShowErrorMessage((string)token["error_description"] ?? (string)token["error"] ?? response.ReasonPhrase);
                            return false;
                        }

                        // The token becomes a default header that is sent with every later request
                        // of this client; GetJson checks for it.
                        this.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
                        return true;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is Newtonsoft.Json.JsonException || ex is System.Threading.Tasks.TaskCanceledException)
            {
                LogManager.LogSilentError(ex);
                UIService.ShowErrorMessage(ex.Message);
                return false;
            }
        }
    }
}
