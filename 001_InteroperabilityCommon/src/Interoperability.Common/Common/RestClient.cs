/*
 * Sends blocking JSON requests to the Hub API and turns every reply into a BaseResultEntity
 * subclass. The public methods choose a verb and a result type and all pass through Send or
 * GetData, then TrySend and SendOnce. TrySend attaches the bearer token from the shared token
 * context, retries once after a 401 if RefreshTokens gets a new access token, and records HTTP
 * errors and exceptions in the result object instead of throwing. The refreshed tokens are written
 * back into that context object, so every holder of it sees them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Common;
using Newtonsoft.Json;

namespace Daldevel.Hub.Interoperability
{
    /// <summary>
    /// JSON over HTTP client of a Daldevel Hub server. Requests carry the Lucid access token; an expired token is
    /// refreshed once through the Lucid token end point.
    /// </summary>
    public class RestClient
    {
        /// <summary>
        /// Null members are left out of request bodies, so unset optional fields are not sent.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly HttpClient httpClient;
        private readonly LucidContext lucidContext;

        public RestClient(string baseAddress, LucidContext lucidContext, AssetServerInformation serverInformation)
        {
            this.BaseAddress = baseAddress.TrimEnd('/');
            this.lucidContext = lucidContext;
            this.ServerInformation = serverInformation;
            // One HttpClient serves every request of this instance and the token refresh as well.
            this.httpClient = new HttpClient();
        }

        public string BaseAddress { get; }

        public AssetServerInformation ServerInformation { get; }

        public string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value, SerializerSettings);
        }

        public InfoDataEntity<T> GetInfoDataRequest<T>(string route)
        {
            return Send<InfoDataEntity<T>>(HttpMethod.Get, route, null);
        }

        public InfoMultipleDataEntity<T> GetInfoMultipleDataRequest<T>(string route)
        {
            return Send<InfoMultipleDataEntity<T>>(HttpMethod.Get, route, null);
        }

        /// <summary>
        /// For routes that answer with the object itself rather than a result envelope.
        /// </summary>
        public InfoDataEntity<T> GetData<T>(string route)
        {
            string body;
            var result = new InfoDataEntity<T>();
            // On failure the result already holds the error that TrySend set. On success the whole
            // body is read as T, and Result is set by hand because the body has no envelope.
            if (TrySend(HttpMethod.Get, route, null, out body, result))
            {
                result.Data = JsonConvert.DeserializeObject<T>(body);
                result.Result = SaveResult.Success;
            }

            return result;
        }

        public TResult PutRequest<TBody, TResult>(string route, TBody body) where TResult : BaseResultEntity, new()
        {
            return Send<TResult>(HttpMethod.Put, route, Json(body));
        }

        public TResult PostRequest<TBody, TResult>(string route, TBody body) where TResult : BaseResultEntity, new()
        {
            return Send<TResult>(HttpMethod.Post, route, Json(body));
        }

        public TResult PostRequest<TResult>(string route, HttpContent content) where TResult : BaseResultEntity, new()
        {
            return Send<TResult>(HttpMethod.Post, route, content);
        }

        public SaveInfoEntity PostRequest(string route)
        {
            return Send<SaveInfoEntity>(HttpMethod.Post, route, null);
        }

        public DeleteInfoEntity DeleteRequest(string route)
        {
            return Send<DeleteInfoEntity>(HttpMethod.Delete, route, null);
        }

        private HttpContent Json(object body)
        {
            return new StringContent(SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private T Send<T>(HttpMethod method, string route, HttpContent content) where T : BaseResultEntity, new()
        {
            string body;
            // A fresh T collects any failure, so HTTP errors and exceptions raised while sending
            // return a T with Result set rather than throwing.
            var failure = new T();
            if (!TrySend(method, route, content, out body, failure))
            {
                return failure;
            }

            // An empty body, such as that of a 204 reply, counts as success. Otherwise the body is
            // read as the result envelope, and its own Result decides IsSuccess. This
            // deserialization runs outside TrySend's try block, so invalid JSON throws to the
            // caller.
            return string.IsNullOrEmpty(body) ? new T { Result = SaveResult.Success } : JsonConvert.DeserializeObject<T>(body);
        }

        private bool TrySend(HttpMethod method, string route, HttpContent content, out string body, BaseResultEntity failure)
        {
            body = null;
            try
            {
                HttpResponseMessage response = SendOnce(method, route, content);
                // Only one refresh and one retry are made. A second 401 falls through to the
                // failure mapping below.
                if (response.StatusCode == HttpStatusCode.Unauthorized && RefreshTokens())
                {
                    response = SendOnce(method, route, content);
                }

                // The body is read before the status check, so a failure can carry the server's
                // text.
                body = response.Content.ReadAsStringAsync().Result;
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                // The status maps as follows: 401 and 403 give UnauthorizedAccess, 404 gives
                // NotFound, and any other status, such as 500, gives Error. The reason phrase
                // becomes ErrorMessage and the body becomes DetailedErrorMessage.
                failure.Result = response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden
                    ? SaveResult.UnauthorizedAccess
                    : response.StatusCode == HttpStatusCode.NotFound ? SaveResult.NotFound : SaveResult.Error;
                failure.ErrorMessage = response.ReasonPhrase;
                failure.DetailedErrorMessage = body;
            }
            catch (Exception ex)
            {
                // Faults thrown through .Result arrive wrapped in AggregateException. ErrorMessage
                // may then be its general text, while DetailedErrorMessage includes the inner
                // exceptions. Exceptions from RefreshTokens also end up here.
                failure.Result = SaveResult.Error;
                failure.ErrorMessage = ex.Message;
                failure.DetailedErrorMessage = ex.ToString();
            }

            return false;
        }

        private HttpResponseMessage SendOnce(HttpMethod method, string route, HttpContent content)
        {
            // A new request message is built for each attempt because HttpClient does not send the
            // same HttpRequestMessage twice.
            var request = new HttpRequestMessage(method, BaseAddress + route) { Content = content };
            // Without a token context or an access token, the request goes out with no
            // Authorization header, as ServerInformationApi's requests do.
            if (lucidContext?.Tokens?.AccessToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", lucidContext.Tokens.AccessToken);
            }

            return httpClient.SendAsync(request).Result;
        }

        private bool RefreshTokens()
        {
            // Without a refresh token or a TokenAuthorizationURI there is nothing to try, and the
            // caller keeps the 401.
            if (string.IsNullOrEmpty(lucidContext?.Tokens?.RefreshToken) || string.IsNullOrEmpty(lucidContext.TokenAuthorizationURI))
            {
                return false;
            }

            // A missing ClientID is sent as an empty value rather than being left out.
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "refresh_token" },
                { "refresh_token", lucidContext.Tokens.RefreshToken },
                { "client_id", lucidContext.ClientID ?? string.Empty }
            });
            HttpResponseMessage response = httpClient.PostAsync(lucidContext.LucidTokenEndPoint, form).Result;
            var data = JsonConvert.DeserializeObject<AuthenticationLucidData>(response.Content.ReadAsStringAsync().Result);
            // A reply that reports failure or has no access token leaves the old tokens in place,
            // and TrySend keeps the first 401.
            if (data == null || !data.Success || string.IsNullOrEmpty(data.AccessToken))
            {
                return false;
            }

            // The Tokens object is replaced on the shared context. If the reply has no new refresh
            // token, the old one is kept.
            lucidContext.Tokens = new LucidTokens { AccessToken = data.AccessToken, RefreshToken = data.RefreshToken ?? lucidContext.Tokens.RefreshToken };
            return true;
        }
    }
}
