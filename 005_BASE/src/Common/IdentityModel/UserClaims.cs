/*
 * Splits an identity token into its three base64url parts and exposes the payload only when
 * FromIdentityToken's checks all pass, in this order: RS256 signature against an RSA key of the
 * discovery key set, issuer, audience, then expiry. The first failure returns null, and decoding,
 * JSON and crypto errors are caught and give null too. GetClaimValue and GetClaimValues read the
 * stored payload and treat a single value and an array alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IdentityModel;
using IdentityModel.Jwk;
using Newtonsoft.Json.Linq;

namespace Daldevel.IdentityModel
{
    /// <summary>
    /// The claims of an identity token (JWT) of the account server, read only once the token is checked: signed with
    /// a key of the server's key set (RS256), issued by the server, for this client, not expired.
    /// </summary>
    public class UserClaims
    {
        /// <summary>
        /// Tolerance for clock drift: a token whose exp is 1000 is still accepted until Unix time
        /// 1300.
        /// </summary>
        private static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(5);

        private readonly JObject payload;

        private UserClaims(JObject payload)
        {
            this.payload = payload;
        }

        /// <summary>The checked claims of the token; null when the token is missing, malformed or fails a check.</summary>
        public static UserClaims FromIdentityToken(string identityToken, string clientID, Endpoints endpoints)
        {
            if (string.IsNullOrEmpty(identityToken) || endpoints == null)
            {
                return null;
            }

            // A signed JWT has a header, a payload and a signature, so any other count of
            // dot-separated parts fails.
            string[] parts = identityToken.Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            try
            {
                JObject header = JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(parts[0])));
                JObject payload = JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(parts[1])));

                // The signature is checked before any claim is read, so issuer, audience and
                // expiry come only from a signed payload.
                if (!IsSigned(header, parts, endpoints.Discovery?.KeySet))
                {
                    return null;
                }

                var claims = new UserClaims(payload);
                // The issuer check is skipped when the endpoints carry no issuer. Otherwise iss
                // must match exactly, case included.
                if (!string.IsNullOrEmpty(endpoints.Issuer) && !string.Equals(claims.GetClaimValue(JwtClaimTypes.Issuer), endpoints.Issuer, StringComparison.Ordinal))
                {
                    return null;
                }

                if (!claims.GetClaimValues(JwtClaimTypes.Audience).Contains(clientID, StringComparer.Ordinal))
                {
                    return null;
                }

                // A missing or non-numeric exp skips the expiry check rather than rejecting the
                // token.
                if (long.TryParse(claims.GetClaimValue(JwtClaimTypes.Expiration), out long expiration)
                    && DateTimeOffset.FromUnixTimeSeconds(expiration) + ClockSkew < DateTimeOffset.UtcNow)
                {
                    return null;
                }

                return claims;
            }
            catch (Exception ex) when (ex is FormatException || ex is Newtonsoft.Json.JsonException || ex is CryptographicException || ex is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The value of the claim (the first one when it has several); null when the token has none.</summary>
        public string GetClaimValue(string claimType)
        {
            return GetClaimValues(claimType).FirstOrDefault();
        }

        public IEnumerable<string> GetClaimValues(string claimType)
        {
            // A null claim type, an absent claim and a JSON null all yield an empty sequence.
            JToken token = claimType == null ? null : payload[claimType];
            if (token == null || token.Type == JTokenType.Null)
            {
                return Enumerable.Empty<string>();
            }

            // An array claim such as aud ["a","b"] yields each element in turn. Any other value
            // yields its single string form.
            return token is JArray array ? array.Select(v => v.ToString()).ToArray() : new[] { token.ToString() };
        }

        private static bool IsSigned(JObject header, string[] parts, JsonWebKeySet keySet)
        {
            // Only RS256 is accepted. Any other alg, or a key set without keys, fails
            // verification.
            if ((string)header["alg"] != "RS256" || keySet?.Keys == null)
            {
                return false;
            }

            // Without a kid, every RSA key in the set is tried until one verifies.
            string kid = (string)header["kid"];
            // The signed input is the header and payload exactly as they appear in the token, not
            // re-serialized JSON.
            byte[] data = Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]);
            byte[] signature = Base64Url.Decode(parts[2]);

            foreach (JsonWebKey key in keySet.Keys.Where(k => k.Kty == "RSA" && (string.IsNullOrEmpty(kid) || k.Kid == kid)))
            {
                if (string.IsNullOrEmpty(key.N) || string.IsNullOrEmpty(key.E))
                {
                    continue;
                }

                using (var rsa = new RSACryptoServiceProvider())
                {
                    // Only the public modulus and exponent are needed to verify.
                    rsa.ImportParameters(new RSAParameters { Modulus = Base64Url.Decode(key.N), Exponent = Base64Url.Decode(key.E) });
                    if (rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
