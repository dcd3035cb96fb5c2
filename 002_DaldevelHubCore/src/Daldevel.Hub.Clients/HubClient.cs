/*
 * Calls the Hub REST API over an HttpClient that the caller supplies and configures. Every call
 * goes through SendAsync, which serializes an optional JSON body, throws HubApiException on any
 * status that is not a success, and otherwise wraps the status and the deserialized body in a
 * HubResponse. The public methods either await that or block on it.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Daldevel.Hub.Clients
{
    /// <summary>
    /// Client of the Daldevel Hub REST API (version 2020 and later). The HttpClient it is given carries the
    /// authentication (see HubClientDelegate).
    /// </summary>
    public partial class HubClient
    {
        private readonly HttpClient httpClient;

        public HubClient(string baseUrl, HttpClient httpClient)
        {
            this.BaseUrl = baseUrl.TrimEnd('/') + "/api/";
            this.httpClient = httpClient;
        }

        public string BaseUrl { get; }

        public Healthz GetHealthz()
        {
            // This blocks on the task. A HubApiException thrown by SendAsync therefore reaches the
            // caller wrapped in AggregateException.
            return SendAsync<Healthz>(HttpMethod.Get, "healthz", null).Result.Result;
        }

        public async Task<AuthenticationResult> PreLoginAsync()
        {
            // Only the deserialized body is returned; the status code is dropped.
            return (await SendAsync<AuthenticationResult>(HttpMethod.Post, "authentication/pre-login", null)).Result;
        }

        /// <summary>
        /// The result type is object, so Json.NET returns the body as a JSON token object, or null
        /// when the body is empty.
        /// </summary>
        public Task<HubResponse<object>> LoginAsync()
        {
            return SendAsync<object>(HttpMethod.Post, "authentication/login", null);
        }

        private async Task<HubResponse<T>> SendAsync<T>(HttpMethod method, string route, object body)
        {
            var request = new HttpRequestMessage(method, BaseUrl + route);
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            // ConfigureAwait(false) lets GetHealthz block on .Result without waiting for the
            // caller's synchronization context. The using block disposes the response once the
            // body is read.
            using (HttpResponseMessage response = await httpClient.SendAsync(request).ConfigureAwait(false))
            {
                string text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    // Unlike RestClient, which returns a failed result object, this client throws
                    // and keeps the status code and body for the caller.
                    throw new HubApiException((int)response.StatusCode, text);
                }

                return new HubResponse<T>
                {
                    StatusCode = (int)response.StatusCode,
                    Result = string.IsNullOrEmpty(text) ? default(T) : JsonConvert.DeserializeObject<T>(text)
                };
            }
        }
    }

    public class HubResponse<T>
    {
        public int StatusCode { get; set; }

        public T Result { get; set; }
    }

    public class HubApiException : Exception
    {
        /// <summary>
        /// The message holds only the status, for example "The Hub answered with HTTP status 404.";
        /// the body is kept in Response.
        /// </summary>
        public HubApiException(int statusCode, string response) : base("The Hub answered with HTTP status " + statusCode + ".")
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }

    public class Healthz
    {
        public string Version { get; set; }
    }

    public partial class AuthenticatedUser
    {
        public Guid Id { get; set; }

        public string Email { get; set; }

        public bool IsEnabled { get; set; }
    }

    public class AuthenticationResult
    {
        public AuthenticatedUser AuthenticatedUser { get; set; }

        public string EncryptedHubKey { get; set; }
    }
}
