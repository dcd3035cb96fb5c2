/*
 * Reads one account from the AIM REST service. GetPassword checks the parameter, may ask the user
 * for a reason, builds the request URL with BuildUrl, may attach a client certificate found by
 * FindCertificate, and parses the JSON reply into a CyberArkAimPasswordResult. Each failure it
 * handles ends in null, and ReadError turns HTTP errors into a log line. The class keeps no state,
 * so calls are independent of each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json.Linq;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Reads an account from CyberArk's Central Credential Provider through its REST web service
    /// (GET .../AIMWebService/api/Accounts?AppID=...&amp;Safe=...&amp;Folder=...&amp;Object=...), authenticated by the
    /// application id and, when set, a client certificate.
    /// </summary>
    public class CyberArkAimRestService : ICyberArkAimService
    {
        private const string AccountsPath = "/AIMWebService/api/Accounts";

        public string ServiceName => "CyberArkAimService";

        public static string BuildUrl(CyberArkAimParameter parameter, string reason)
        {
            var baseUrl = (parameter.AimUrl ?? string.Empty).Trim().TrimEnd('/');
            // A value without a scheme is taken as a host name and gets https.
            if (!baseUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !baseUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                baseUrl = "https://" + baseUrl;
            }

            // The path is appended only when the URL does not already hold the accounts route, so
            // a full endpoint URL is kept as given.
            if (baseUrl.IndexOf("/api/Accounts", StringComparison.OrdinalIgnoreCase) < 0)
            {
                baseUrl += AccountsPath;
            }

            // AppID is always sent, even when empty. The other parameters are dropped when null or
            // empty, and each value is percent-escaped.
            var query = new List<string> { "AppID=" + Uri.EscapeDataString(parameter.AppID ?? string.Empty) };
            Add(query, "Safe", parameter.Safe);
            Add(query, "Folder", parameter.Folder);
            Add(query, "Object", parameter.Object);
            Add(query, "Reason", reason);
            return baseUrl + "?" + string.Join("&", query);
        }

        public CyberArkAimPasswordResult GetPassword(CyberArkAimParameter parameter)
        {
            // With no parameter, AimUrl or AppID, nothing is sent to the server.
            if (parameter == null || string.IsNullOrWhiteSpace(parameter.AimUrl) || string.IsNullOrWhiteSpace(parameter.AppID))
            {
                return null;
            }

            var reason = parameter.Reason;
            // The user is asked only when no reason is stored, and cancelling the prompt aborts
            // the read.
            if (parameter.PromptForReason && string.IsNullOrEmpty(reason))
            {
                var answer = UIService.ShowPromptCyberArkAIM();
                if (answer == null || answer.Canceled)
                {
                    return null;
                }

                reason = answer.Result;
            }

            var request = (HttpWebRequest)WebRequest.Create(BuildUrl(parameter, reason));
            request.Method = "GET";
            request.Accept = "application/json";
            // In any other certificate mode the request carries no client certificate and relies
            // on the application id alone.
            if (parameter.CertificateMode == CyberArkAimCertificateMode.Thumbprint)
            {
                var certificate = FindCertificate(parameter.CertificateThumbprint);
                // A thumbprint that matches nothing in either store stops the read before any
                // request is sent.
                if (certificate == null)
                {
                    LogManager.LogError("CyberArk AIM: no certificate with thumbprint " + parameter.CertificateThumbprint + " was found.");
                    return null;
                }

                request.ClientCertificates.Add(certificate);
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    var json = JObject.Parse(reader.ReadToEnd());
                    // The password is the reply's Content field. A reply without it gives null
                    // rather than a result with no password, while UserName and Address may be
                    // null.
                    var password = (string)json["Content"];
                    if (password == null)
                    {
                        return null;
                    }

                    return new CyberArkAimPasswordResult((string)json["UserName"], password, (string)json["Address"]);
                }
            }
            catch (WebException ex)
            {
                // GetResponse raises error status codes as WebException, so server refusals are
                // logged and reported as null here as well.
                LogManager.LogError("CyberArk AIM: " + ReadError(ex));
                return null;
            }
        }

        private static void Add(List<string> query, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                query.Add(name + "=" + Uri.EscapeDataString(value));
            }
        }

        private static X509Certificate2 FindCertificate(string thumbprint)
        {
            // Spaces and colons are removed, so a thumbprint copied as "AB:CD EF" is looked up as
            // "ABCDEF".
            var wanted = (thumbprint ?? string.Empty).Replace(" ", string.Empty).Replace(":", string.Empty);
            if (wanted.Length == 0)
            {
                return null;
            }

            // The current user's store is searched before the machine's, and the first match wins.
            // Passing false for validOnly means expired or untrusted certificates are returned
            // too.
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                var store = new X509Store(StoreName.My, location);
                try
                {
                    store.Open(OpenFlags.ReadOnly);
                    var found = store.Certificates.Find(X509FindType.FindByThumbprint, wanted, false);
                    if (found.Count > 0)
                    {
                        return found[0];
                    }
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    // the store cannot be opened here; try the next one
                }
                finally
                {
                    // Close runs whether or not the store opened or a certificate was found.
                    store.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// Gives the status code with the service's ErrorCode and ErrorMsg when the body is JSON.
        /// It gives the status code with the raw body when the body is not JSON, and the exception
        /// message when no HTTP response came back.
        /// </summary>
        private static string ReadError(WebException ex)
        {
            if (ex.Response is HttpWebResponse response)
            {
                using (var reader = new StreamReader(response.GetResponseStream() ?? Stream.Null))
                {
                    var body = reader.ReadToEnd();
                    try
                    {
                        var json = JObject.Parse(body);
                        return $"{(int)response.StatusCode} {json["ErrorCode"]}: {json["ErrorMsg"]}";
                    }
                    catch (Newtonsoft.Json.JsonException)
                    {
                        return $"{(int)response.StatusCode} {body}";
                    }
                }
            }

            return ex.Message;
        }
    }
}
