/*
 * Talks to a CyberArk PVWA server over HTTP with JSON bodies. Every call builds its address with
 * Combine and goes through Send, apart from the v9 password, which uses CreateRequest directly and
 * is returned as plain text. Login gives the session token that the other calls pass in and that
 * ends up in the Authorization header; Logoff closes that session. Replies are mapped onto account
 * and safe objects, with an account's domain taken either from its address or from a named custom
 * attribute. Failed logon and logoff are logged and swallowed, while errors from the other calls
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Client of CyberArk's Password Vault Web Access (PVWA) REST API: logon and logoff, safes, accounts and their
    /// passwords; the v10 API ("/API/...", "/api/...") and the classic v9 web services ("/WebServices/...").
    /// </summary>
    public static class CyberArkManager
    {
        public const int BatchSize = 500;

        public static CyberArkAccountV10 GetAccount(string url, string virtualDirectory, string sessionToken, string accountId, CyberArkDomainSearchMethod domainSearchMethod, CyberArkDomainField domainField, string domainCustomField)
        {
            // The account id is escaped as a single path segment. An empty reply gives null, which
            // ToAccount turns into an account with all fields empty.
            var json = (JObject)Send("GET", Combine(url, virtualDirectory, "api/Accounts/" + Uri.EscapeDataString(accountId)), sessionToken, null);
            var account = ToAccount(json);
            var useCustom = domainField == CyberArkDomainField.CustomAttribute || domainSearchMethod == CyberArkDomainSearchMethod.CustomAttribute;
            // If either setting is CustomAttribute, the domain comes from that attribute through
            // GetProperty (empty when absent); otherwise it repeats the address.
            account.Domain = useCustom ? GetProperty(json, domainCustomField) : account.Address;
            return account;
        }

        public static string GetAccountPassword(string url, string virtualDirectory, string sessionToken, string accountId)
        {
            // Retrieving a password takes a JSON body stating a reason, sent here as the program's
            // name.
            var body = new JObject { ["reason"] = "Remote Desktop Manager" };
            var result = Send("POST", Combine(url, virtualDirectory, "api/Accounts/" + Uri.EscapeDataString(accountId) + "/Password/Retrieve"), sessionToken, body);
            // A JSON string reply is unwrapped, any other reply is returned as its JSON text, and
            // an empty reply gives null.
            return result?.Type == JTokenType.String ? (string)result : result?.ToString();
        }

        public static string GetAccountPasswordV9(string url, string virtualDirectory, string sessionToken, string accountId)
        {
            // The v9 credentials come from a plain GET, and the response body is returned exactly
            // as received, without JSON parsing.
            var request = CreateRequest("GET", Combine(url, virtualDirectory, "WebServices/PIMServices.svc/Accounts/" + Uri.EscapeDataString(accountId) + "/Credentials"), sessionToken);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>The accounts of a safe, <see cref="BatchSize"/> at a time from <paramref name="offset"/>.</summary>
        public static List<CyberArkAccountV10> GetAccounts(string url, string virtualDirectory, string sessionToken, string safeName, int offset)
        {
            // The whole filter expression is escaped as one value; offset and limit page through
            // the safe, so offset 1000 asks for accounts 1000 to 1499.
            var path = "api/Accounts?filter=" + Uri.EscapeDataString("safeName eq " + safeName) + "&offset=" + offset + "&limit=" + BatchSize;
            var json = (JObject)Send("GET", Combine(url, virtualDirectory, path), sessionToken, null);
            // A reply without a value array gives an empty list, not null.
            return (json?["value"] as JArray ?? new JArray()).OfType<JObject>().Select(ToAccount).ToList();
        }

        public static CyberArkAccountsV9 GetAccountsV9(string url, string virtualDirectory, string sessionToken, string safeName, string keywords, CyberArkDomainSearchMethod domainSearchMethod, CyberArkDomainField domainField, string domainCustomField)
        {
            // Null keywords or safe names are sent as empty values.
            var path = "WebServices/PIMServices.svc/Accounts?Keywords=" + Uri.EscapeDataString(keywords ?? string.Empty) + "&Safe=" + Uri.EscapeDataString(safeName ?? string.Empty);
            var json = (JObject)Send("GET", Combine(url, virtualDirectory, path), sessionToken, null);
            var useCustom = domainField == CyberArkDomainField.CustomAttribute || domainSearchMethod == CyberArkDomainSearchMethod.CustomAttribute;
            var accounts = new List<CyberArkAccountV9>();
            foreach (var item in (json?["accounts"] as JArray ?? new JArray()).OfType<JObject>())
            {
                // Each v9 account carries its fields as Key/Value pairs. Keys match ignoring case,
                // and for a repeated key only the first value is kept, so two Address pairs give
                // the first address.
                var properties = (item["Properties"] as JArray ?? new JArray()).OfType<JObject>()
                    .GroupBy(p => (string)p["Key"] ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => (string)g.First()["Value"] ?? string.Empty, StringComparer.OrdinalIgnoreCase);
                properties.TryGetValue("UserName", out var userName);
                properties.TryGetValue("Address", out var address);
                // The domain defaults to the address. When a custom attribute is chosen and named,
                // the lookup replaces it, and a missing attribute leaves null, which becomes empty
                // below rather than the address.
                var domain = address;
                if (useCustom && !string.IsNullOrEmpty(domainCustomField))
                {
                    properties.TryGetValue(domainCustomField, out domain);
                }

                accounts.Add(new CyberArkAccountV9
                {
                    AccountID = (string)item["AccountID"] ?? string.Empty,
                    Username = userName ?? string.Empty,
                    Address = address ?? string.Empty,
                    Domain = domain ?? string.Empty,
                });
            }

            return new CyberArkAccountsV9(accounts.ToArray());
        }

        public static CyberArkSafe[] GetSafes(string url, string virtualDirectory, string sessionToken)
        {
            var json = (JObject)Send("GET", Combine(url, virtualDirectory, "api/Safes"), sessionToken, null);
            // Safes are read from "value" or, failing that, "Safes"; if neither is present, the
            // result is an empty array.
            var safes = json?["value"] as JArray ?? json?["Safes"] as JArray ?? new JArray();
            return safes.ToObject<CyberArkSafe[]>();
        }

        public static void LogInavalidLicenseError(Connection connection)
        {
            // A null connection is logged with an empty name.
            LogManager.LogError("CyberArk: the integration requires at least a site license; entry not resolved: " + (connection?.Name ?? string.Empty));
        }

        /// <summary>Logs on and gives the session token; null when the server refuses.</summary>
        public static string Login(string url, string virtualDirectory, CyberArkApiVersion apiVersion, CyberArkAuthenticationMode authenticationMode, string username, string password)
        {
            // Null credentials are sent as empty strings.
            var body = new JObject { ["username"] = username ?? string.Empty, ["password"] = password ?? string.Empty };
            try
            {
                if (apiVersion == CyberArkApiVersion.V10)
                {
                    // The authentication mode picks the path segment, so LDAP gives
                    // API/auth/LDAP/Logon. Only a bare JSON string reply is taken as the token;
                    // any other reply counts as no token.
                    var token = Send("POST", Combine(url, virtualDirectory, "API/auth/" + AuthenticationPath(authenticationMode) + "/Logon"), null, body);
                    return token?.Type == JTokenType.String ? (string)token : null;
                }

                var result = Send("POST", Combine(url, virtualDirectory, "WebServices/auth/" + AuthenticationPath(authenticationMode) + "/CyberArkAuthenticationService.svc/Logon"), null, body);
                // The v9 service wraps the token in CyberArkLogonResult; an empty reply or a
                // missing field gives null.
                return (string)result?["CyberArkLogonResult"];
            }
            catch (WebException ex)
            {
                // Only WebException is caught, which HttpWebRequest raises for an error status. It
                // is logged with its status and body and turned into null; any other exception
                // still reaches the caller.
                LogManager.LogError("CyberArk: logon failed: " + ReadError(ex));
                return null;
            }
        }

        public static void Logoff(string url, string virtualDirectory, CyberArkApiVersion apiVersion, string sessionToken)
        {
            // On v9 the logoff path always uses the CyberArk segment, whatever mode was used to
            // log on.
            var path = apiVersion == CyberArkApiVersion.V10 ? "API/Auth/Logoff" : "WebServices/auth/Cyberark/CyberArkAuthenticationService.svc/Logoff";
            try
            {
                Send("POST", Combine(url, virtualDirectory, path), sessionToken, new JObject());
            }
            catch (WebException ex)
            {
                // A failed logoff goes only to the debug log, so the caller never sees it.
                LogManager.LogDebug("CyberArk: logoff failed: " + ReadError(ex));
            }
        }

        private static string AuthenticationPath(CyberArkAuthenticationMode mode)
        {
            switch (mode)
            {
                case CyberArkAuthenticationMode.LDAP:
                    return "LDAP";
                case CyberArkAuthenticationMode.Radius:
                    return "RADIUS";
                case CyberArkAuthenticationMode.Windows:
                    return "Windows";
                default:
                    // Any mode not listed falls back to the CyberArk path.
                    return "CyberArk";
            }
        }

        private static string Combine(string url, string virtualDirectory, string path)
        {
            var root = (url ?? string.Empty).Trim().TrimEnd('/');
            if (!root.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !root.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                root = "https://" + root;
            }

            var directory = (virtualDirectory ?? string.Empty).Trim('/');
            return root + "/" + (directory.Length > 0 ? directory + "/" : string.Empty) + path;
        }

        private static HttpWebRequest CreateRequest(string method, string url, string sessionToken)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Accept = "application/json";
            if (!string.IsNullOrEmpty(sessionToken))
            {
                // The token goes into the Authorization header as is, with no scheme in front.
                // Calls without a token, such as logon, send no header.
                request.Headers[HttpRequestHeader.Authorization] = sessionToken;
            }

            return request;
        }

        private static string GetProperty(JObject account, string name)
        {
            if (account == null || string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            // The attribute is looked up first among the platform account properties, then among
            // the top-level fields, ignoring case; the value's text is returned, or empty when
            // neither has it.
            var properties = account["platformAccountProperties"] as JObject;
            var value = properties?.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value
                ?? account.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
            return value?.ToString() ?? string.Empty;
        }

        private static string ReadError(WebException ex)
        {
            // When the server answered with an error status, the code and body are joined, such as
            // "401 " followed by the body. Without a response, as with a connection failure, only
            // the exception message is kept.
            if (ex.Response is HttpWebResponse response)
            {
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    return (int)response.StatusCode + " " + reader.ReadToEnd();
                }
            }

            return ex.Message;
        }

        private static JToken Send(string method, string url, string sessionToken, JObject body)
        {
            var request = CreateRequest(method, url, sessionToken);
            if (body != null)
            {
                // The body is written as compact UTF-8 JSON, and ContentLength has to be set
                // before the request stream is opened.
                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                request.ContentType = "application/json";
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
            {
                var text = reader.ReadToEnd();
                // An empty or whitespace-only reply gives null instead of a parse error, so
                // callers receive null.
                return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
            }
        }

        private static CyberArkAccountV10 ToAccount(JObject json)
        {
            if (json == null)
            {
                return new CyberArkAccountV10 { Address = string.Empty, Domain = string.Empty, ID = string.Empty, Name = string.Empty, SafeName = string.Empty, Username = string.Empty };
            }

            // Domain is left empty here; GetAccount fills it in afterwards.
            return new CyberArkAccountV10
            {
                ID = (string)json["id"] ?? string.Empty,
                Name = (string)json["name"] ?? string.Empty,
                Address = (string)json["address"] ?? string.Empty,
                Username = (string)json["userName"] ?? string.Empty,
                SafeName = (string)json["safeName"] ?? string.Empty,
                Domain = string.Empty,
            };
        }
    }
}
