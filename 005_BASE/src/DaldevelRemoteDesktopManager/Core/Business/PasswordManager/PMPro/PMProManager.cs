/*
 * Calls the Password Manager Pro REST API and chooses which API token to use. Every lookup goes
 * through Get. Get builds the request from the server URL that WebUrl derives from the connection,
 * sends the token in the AUTHTOKEN header, and returns the reply's Details only when the result
 * status is Success. Each failure becomes null. The token helpers filter the user settings' token
 * list by workstation. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Client of ManageEngine Password Manager Pro's REST API (.../restapi/json/v1/resources...), authenticated by an
    /// API token. The user's tokens are kept per workstation in the user settings (PMProTokenArray).
    /// </summary>
    public static class PMProManager
    {
        public static string GetAccountName(CredentialsConnection connection)
        {
            var accounts = GetAccounts(WebUrl(connection), connection?.PMProResourceID, connection?.PMProAuthToken);
            // When connection is null, GetAccounts gets no resource id and returns null, so the
            // short-circuit keeps connection from being dereferenced.
            return accounts != null && accounts.TryGetValue(connection.PMProAccountID ?? string.Empty, out var name) ? name : null;
        }

        /// <summary>The accounts of a resource: id to name; null when the server cannot be read.</summary>
        public static Dictionary<string, string> GetAccounts(string url, string resourceID, string token)
        {
            if (string.IsNullOrEmpty(resourceID))
            {
                return null;
            }

            // The account list and the resource name come from this same endpoint, which
            // GetResourceName also calls.
            var details = Get(url, "resources/" + Uri.EscapeDataString(resourceID) + "/accounts", token) as JObject;
            if (details == null)
            {
                return null;
            }

            // Entries without an id are skipped, and a repeated id keeps its first entry, so
            // ToDictionary never meets a duplicate key. A missing name becomes "".
            return (details["ACCOUNT LIST"] as JArray ?? new JArray()).OfType<JObject>()
                .Where(a => a["ACCOUNT ID"] != null)
                .GroupBy(a => (string)a["ACCOUNT ID"])
                .ToDictionary(g => g.Key, g => (string)g.First()["ACCOUNT NAME"] ?? string.Empty);
        }

        public static string GetPassword(CredentialsConnection connection)
        {
            if (connection == null || string.IsNullOrEmpty(connection.PMProResourceID) || string.IsNullOrEmpty(connection.PMProAccountID))
            {
                return null;
            }

            var path = "resources/" + Uri.EscapeDataString(connection.PMProResourceID) + "/accounts/" + Uri.EscapeDataString(connection.PMProAccountID) + "/password";
            var details = Get(WebUrl(connection), path, connection.PMProAuthToken) as JObject;
            // Null when an id is missing, the server can't be read, or the reply has no PASSWORD.
            return (string)details?["PASSWORD"];
        }

        /// <summary>The user's tokens for this workstation, with <paramref name="currentToken"/> when it is not one of them.</summary>
        public static PMProToken[] GetPMProTokenComboArray(string currentToken)
        {
            // A token with no workstation applies on every machine. The others apply only where
            // Workstation equals this machine's name, ignoring case.
            var tokens = (DataSourceService.UserSettings.PMProTokenArray ?? new PMProToken[0])
                .Where(t => t != null && (string.IsNullOrEmpty(t.Workstation) || string.Equals(t.Workstation, Environment.MachineName, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            // The current token is added back when it belongs to another workstation, so the list
            // can still show the entry's selection. A current token absent from the settings is
            // not added.
            if (!string.IsNullOrEmpty(currentToken) && !tokens.Any(t => string.Equals(t.Token, currentToken, StringComparison.OrdinalIgnoreCase)))
            {
                var stored = (DataSourceService.UserSettings.PMProTokenArray ?? new PMProToken[0])
                    .FirstOrDefault(t => t != null && string.Equals(t.Token, currentToken, StringComparison.OrdinalIgnoreCase));
                if (stored != null)
                {
                    tokens.Add(stored);
                }
            }

            return tokens.ToArray();
        }

        public static string GetResourceName(CredentialsConnection connection)
        {
            if (connection == null || string.IsNullOrEmpty(connection.PMProResourceID))
            {
                return null;
            }

            var details = Get(WebUrl(connection), "resources/" + Uri.EscapeDataString(connection.PMProResourceID) + "/accounts", connection.PMProAuthToken) as JObject;
            return (string)details?["RESOURCE NAME"];
        }

        /// <summary>The resources the token may see: id to name; null when the server cannot be read.</summary>
        public static Dictionary<string, string> GetResources(string url, string token)
        {
            var details = Get(url, "resources", token) as JArray;
            // Ids are deduplicated as in GetAccounts, and the result is null when Details is not
            // an array.
            return details?.OfType<JObject>()
                .Where(r => r["RESOURCE ID"] != null)
                .GroupBy(r => (string)r["RESOURCE ID"])
                .ToDictionary(g => g.Key, g => (string)g.First()["RESOURCE NAME"] ?? string.Empty);
        }

        /// <summary>
        /// The token to use for an entry whose stored token is <paramref name="storedToken"/>: that token when the user
        /// settings hold it (or hold no token at all), else the user's only token for this workstation; null when none.
        /// </summary>
        public static string ResolveLocalToken(string storedToken)
        {
            var tokens = DataSourceService.UserSettings.PMProTokenArray ?? new PMProToken[0];
            // The stored token is kept when the settings hold no tokens or hold this one. Example:
            // the settings hold only A for this machine and the stored token is B, so A is
            // returned. With two tokens for this machine, null is returned.
            if (!string.IsNullOrEmpty(storedToken)
                && (tokens.Length == 0 || tokens.Any(t => t != null && string.Equals(t.Token, storedToken, StringComparison.OrdinalIgnoreCase))))
            {
                return storedToken;
            }

            // Unlike GetPMProTokenComboArray, tokens without a workstation are not counted here.
            var local = tokens.Where(t => t != null && string.Equals(t.Workstation, Environment.MachineName, StringComparison.OrdinalIgnoreCase)).ToArray();
            return local.Length == 1 ? local[0].Token : null;
        }

        private static JToken Get(string url, string path, string token)
        {
            // Without a URL or a token, no request is made.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(token))
            {
                return null;
            }

            var request = (HttpWebRequest)WebRequest.Create(url.TrimEnd('/') + "/restapi/json/v1/" + path);
            request.Method = "GET";
            request.Accept = "application/json";
            request.Headers["AUTHTOKEN"] = token;
            try
            {
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    var operation = JObject.Parse(reader.ReadToEnd())["operation"];
                    var result = operation?["result"];
                    // The status is compared ignoring case. A reply without operation or result
                    // counts as a failure, and its message is logged as empty.
                    if (!string.Equals((string)result?["status"], "Success", StringComparison.OrdinalIgnoreCase))
                    {
                        LogManager.LogError("Password Manager Pro: " + (string)result?["message"]);
                        return null;
                    }

                    // operation is non-null here, since result was read from it and matched
                    // Success.
                    return operation["Details"];
                }
            }
            catch (WebException ex)
            {
                // Only WebException is caught here.
                LogManager.LogError("Password Manager Pro: " + ex.Message);
                return null;
            }
        }

        private static string WebUrl(CredentialsConnection connection)
        {
            if (connection == null || string.IsNullOrEmpty(connection.PMProWebUrl))
            {
                return null;
            }

            var url = connection.PMProWebUrl.Trim();
            if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                url = "https://" + url;
            }

            var uri = new UriBuilder(url);
            if (connection.PMProPort > 0 && uri.Uri.IsDefaultPort)
            {
                uri.Port = connection.PMProPort;
            }

            return uri.Uri.GetLeftPart(UriPartial.Authority) + uri.Path.TrimEnd('/');
        }
    }
}
