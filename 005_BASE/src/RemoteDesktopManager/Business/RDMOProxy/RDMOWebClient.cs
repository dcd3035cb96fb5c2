/*
 * Sends synchronous JSON requests to the online service's API and maps the answers to typed
 * results. Every public call goes through Send. Send joins the trimmed server address with "/api/"
 * and the route, adds the bearer token current at call time, serializes the body and blocks until
 * the answer is read. Failed statuses throw, and empty answers become the type's default, which
 * some callers replace with empty results.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Daldevel.Cloud.ApiWrapper.Models;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// HTTP calls to the online service's API (routes under api/), with the signed-in user's bearer token.
    /// </summary>
    public partial class RDMOWebClient
    {
        /// <summary>
        /// Invoked on every request, so the token used is whatever the owner holds at that moment.
        /// </summary>
        private readonly Func<string> bearerToken;
        private readonly HttpClient httpClient;

        public RDMOWebClient(string server, Func<string> bearerToken)
        {
            // Trailing slashes are removed so routes join with exactly one '/'. RDMOWebApiClient
            // compares its current address against this trimmed value.
            Server = (server ?? string.Empty).TrimEnd('/');
            this.bearerToken = bearerToken;
            httpClient = new HttpClient();
        }

        public string Server { get; }

        /// <summary>The Hub instances the account can reach.</summary>
        public InfoMultipleDataEntity<UserService> GetHubs()
        {
            return Send<InfoMultipleDataEntity<UserService>>(HttpMethod.Get, "user-services", null) ?? new InfoMultipleDataEntity<UserService>();
        }

        public RDMOSaveBackupResult SaveBackup(string dataSourceName, string connections, int entryCount, int itemCount, bool manualBackup)
        {
            return Send<RDMOSaveBackupResult>(HttpMethod.Post, "backups", new
            {
                DataSourceName = dataSourceName,
                Data = connections,
                EntryCount = entryCount,
                ItemCount = itemCount,
                ManualBackup = manualBackup,
            });
        }

        public RDMOBackupHistory[] GetBackupHistory(string dataSourceName)
        {
            // A null name is sent as an empty value, giving the route "backups?dataSourceName=".
            // Names are escaped, so a space or '&' cannot break the query.
            return Send<RDMOBackupHistory[]>(HttpMethod.Get, "backups?dataSourceName=" + Uri.EscapeDataString(dataSourceName ?? string.Empty), null) ?? new RDMOBackupHistory[0];
        }

        /// <summary>The entries of a backup (XML).</summary>
        public string GetBackup(string dataSourceName, int historyId)
        {
            // Example: history 7 of data source "A" requests "backups/7?dataSourceName=A", and the
            // answer is deserialized as a JSON string.
            return Send<string>(HttpMethod.Get, "backups/" + historyId + "?dataSourceName=" + Uri.EscapeDataString(dataSourceName ?? string.Empty), null);
        }

        public bool SendSchemaMessage(string xml, string body)
        {
            Send<object>(HttpMethod.Post, "support/schema", new { Schema = xml, Body = body });
            return true;
        }

        private T Send<T>(HttpMethod method, string route, object body)
        {
            // Without an address, no request is attempted.
            if (string.IsNullOrEmpty(Server))
            {
                throw new InvalidOperationException("The online service has no address.");
            }

            var request = new HttpRequestMessage(method, Server + "/api/" + route);
            // With no token, the request goes out without an Authorization header.
            string token = bearerToken?.Invoke();
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }

            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            // Blocks the calling thread on the asynchronous send; the response is disposed once
            // read.
            using (HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult())
            {
                // The body is read before the status check so the error message can include what
                // the service returned.
                string text = response.Content == null ? null : response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRequestException(string.Format("The online service answered {0}: {1}", (int)response.StatusCode, text));
                }

                // An empty or whitespace body yields default(T), which is null for the reference
                // types requested here.
                return string.IsNullOrWhiteSpace(text) ? default(T) : JsonConvert.DeserializeObject<T>(text);
            }
        }
    }
}
