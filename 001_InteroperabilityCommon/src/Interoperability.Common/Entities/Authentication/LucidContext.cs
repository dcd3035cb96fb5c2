/*
 * Holds a client ID, an authorization URI and a LucidTokens pair of access and refresh tokens.
 * Assigning Tokens raises OnUpdateLucidTokens. The token endpoint is resolved lazily: the OpenID
 * Connect discovery document under the authorization URI is fetched, and its "token_endpoint"
 * value is cached.
 */
using System;
using Daldevel.Hub.Interoperability.Common;

using System.Net;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;

namespace Daldevel.Hub.Interoperability.Entities.Authentication
{
    public class LucidContext
    {
        public LucidContext(string tokenAuthorizationUri)
        {
            TokenAuthorizationURI = tokenAuthorizationUri;
        }
        public LucidContext(string clientId , LucidTokens tokens,string tokenAuthorizationUrI)
        {
            ClientID = clientId;
            // Setting the field directly does not raise OnUpdateLucidTokens; only the Tokens
            // setter does.
            this.tokens = tokens;
            this.TokenAuthorizationURI = tokenAuthorizationUrI;
        }

        LucidTokens tokens;
        string lucidTokenEndPoint;
        public event EventHandler<LucidTokens> OnUpdateLucidTokens; 
        public string ClientID { get; set; }
        public string TokenAuthorizationURI { get; set; }

        public string LucidTokenEndPoint
        {
            get
            {
                // A cached non-empty value is returned as is. A null result from discovery is not
                // kept, so each later read repeats the HTTP request.
                if (!String.IsNullOrEmpty(lucidTokenEndPoint))
                    return lucidTokenEndPoint;

                return lucidTokenEndPoint = GetLucidTokenEndPoint(this.TokenAuthorizationURI);
            }
            set
            {
                lucidTokenEndPoint = value;
            }

        }

        public LucidTokens Tokens
        {
            get
            {
                return tokens;
            }
            set
            {
                tokens = value;
                // The event fires on every assignment, including null and a value identical to the
                // current one.
                OnUpdateLucidTokens?.Invoke(this, tokens);
            }
        }

        public static string GetLucidTokenEndPoint(string tokenAuthorizationUri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(tokenAuthorizationUri + "/.well-known/openid-configuration");
            request.Method = "GET";
            request.ContentType = "application/json";
            string text;



            // GetResponse blocks, and it throws WebException on a failed connection or an error
            // status code instead of returning.
            using (StreamReader iStream = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
            {
                text = iStream.ReadToEnd();
            }

            JObject jsonObject;
            try
            {
                jsonObject = JsonConvert.DeserializeObject<JObject>(text);
            }
            catch (JsonReaderException)
            {
                return null;
            }
            JToken tokenEndPoint;


            if (jsonObject.TryGetValue("token_endpoint", out tokenEndPoint))
                return tokenEndPoint.Value<string>();

            return null;

        }
    }

    public class LucidTokens
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

    }
}
