using Newtonsoft.Json;

using Daldevel.Hub.Interoperability.Common;
using Newtonsoft.Json.Linq;

namespace Daldevel.Hub.Interoperability.Entities.Authentication
{
    /// <summary>
    /// Data returned by the authentication process.
    /// </summary>
    public class AuthenticationLucidData
    {
        /// <summary>
        /// The Bearer token, type defined by the <see cref="TokenType"/> field.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; internal set; }

        /// <summary>
        /// The error message, null if no error occurs.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; internal set; }

        /// <summary>
        /// <para>Gets a value indicating whether the authentication was successful.</para>
        /// <para>This property is <b>true</b> if no error occurs.</para>
        /// </summary>
        public bool Success => string.IsNullOrEmpty(Error);

        /// <summary>
        /// The access token's lifetime in seconds.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; internal set; }

        /// <summary>
        /// The ID token.
        /// </summary>
        [JsonProperty("id_token")]
        public string IDToken { get; internal set; }

        /// <summary>
        /// The refresh token, which can be used to obtain new access tokens.
        /// </summary>
        [JsonProperty("refresh_token")]
        public string RefreshToken { get; internal set; }

        /// <summary>
        /// The authenticator scope parameter.
        /// </summary>
        [JsonProperty("scope")]
        public string Scope { get; internal set; }

        /// <summary>
        /// The Bearer token type.
        /// </summary>
        [JsonProperty("token_type")]
        public string TokenType { get; internal set; }
    }


}
