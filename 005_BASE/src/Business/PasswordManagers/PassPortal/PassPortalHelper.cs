/*
 * Wraps the Passportal REST calls: each public method picks a path, a verb and either a token or a
 * form, and hands them to Send, which blocks until the reply arrives. RequestUser turns the user's
 * e-mail, password and passphrase into a key pair, and GetAuthenticationToken trades that pair for
 * a token and user id. The GET calls send that token in a header. Send does not let exceptions
 * out; a failed call yields a result with Response false and a message.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Calls of the Passportal REST API (api/v2) that the credential entry uses: the user's key pair, a session token,
    /// the clients, folders and passwords the user can see. A failed call comes back with Response false and the reason.
    /// </summary>
    public static class PassPortalHelper
    {
        public static PassPortalAuthenticationResult GetAuthenticationToken(string url, string key, string secret)
        {
            // The key goes in the "content" field and the secret in "contentHash"; no token exists
            // yet, so none is sent.
            return Send<PassPortalAuthenticationResult>(url, HttpMethod.Post, "auth/client_token", null,
                new Dictionary<string, string> { { "content", key }, { "contentHash", secret } });
        }

        public static PassPortalPasswordsResult GetAllPasswords(string url, string token)
        {
            return Send<PassPortalPasswordsResult>(url, HttpMethod.Get, "passwords", token, null);
        }

        public static PassPortalClientsResult GetClients(string url, string token, string userId)
        {
            // The user id is escaped for the query string, and a null id sends an empty value.
            return Send<PassPortalClientsResult>(url, HttpMethod.Get, "clients?userId=" + Uri.EscapeDataString(userId ?? string.Empty), token, null);
        }

        public static PassPortalFoldersResult GetFolders(string url, string token)
        {
            return Send<PassPortalFoldersResult>(url, HttpMethod.Get, "folders", token, null);
        }

        public static PassPortalRequestUserResult RequestUser(string url, string username, string password, string passphrase)
        {
            return Send<PassPortalRequestUserResult>(url, HttpMethod.Post, "auth/request_user", null,
                new Dictionary<string, string> { { "email", username }, { "password", password }, { "passphrase", passphrase } });
        }

        private static T Send<T>(string url, HttpMethod method, string path, string token, Dictionary<string, string> form)
            where T : PassPortalResult, new()
        {
            try
            {
                // A new client per call, disposed together with the request when the call ends.
                using (var client = new HttpClient())
                using (var request = new HttpRequestMessage(method, BuildUri(url, path)))
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        request.Headers.Add("x-access-token", token);
                    }

                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    if (form != null)
                    {
                        request.Content = new FormUrlEncodedContent(form);
                    }

                    // Waits synchronously on the async send and read, so the calling thread is
                    // held for the whole round trip.
                    using (HttpResponseMessage response = client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        // An empty or blank body, or JSON that deserializes to null, gets a result
                        // built from the HTTP reason phrase instead.
                        T result = string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject<T>(body);
                        if (result == null)
                        {
                            result = new T { Response = false, Message = response.ReasonPhrase };
                        }
                        else if (!response.IsSuccessStatusCode)
                        {
                            // On an error status the server's message is kept, but Response is
                            // forced false even if the body said success.
                            result.Response = false;
                        }

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, URI and JSON errors end here, and the exception message becomes the
                // result's Message.
                LogManager.LogSilentError(ex);
                return new T { Response = false, Message = ex.Message };
            }
        }

        private static Uri BuildUri(string url, string path)
        {
            string baseUrl = (url ?? string.Empty).Trim();
            if (!baseUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                baseUrl = "https://" + baseUrl;
            }

            return new Uri(baseUrl.TrimEnd('/') + "/api/v2/" + path);
        }
    }
}
