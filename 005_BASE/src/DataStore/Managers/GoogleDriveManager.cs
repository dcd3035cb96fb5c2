/*
 * Signs a user in to Google Drive through the OAuth 2.0 authorization-code flow with PKCE, and
 * maps Drive file types to export formats and file extensions. DoGoogleDriveAuthentication creates
 * a random verifier and a random state, opens the browser at the consent page, and blocks on a
 * loopback HttpListener until the redirect arrives. GetTokens then trades the returned code and
 * the verifier for tokens. The listener is kept in a static field so that
 * CancelGoogleDriveAuthentication, called from another thread, can stop it and end the wait. The
 * refresh token is also stored in the static GoogleDriveLoginCode, which
 * ValidateGoogleDriveAccount clears after its login prompt.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using GoogleDriveClient = RemoteDesktopManager.GoogleDrive.GoogleDriveClient;
using ServicePack;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GoogleDriveManager
    {
        private const string AuthorizationEndpoint = @"https://accounts.google.com/o/oauth2/v2/auth";
        private const string EXCEL_EXPORT_MIMETYPE = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        private const string GOOGLE_DOCS_MIMETYPE = "application/vnd.google-apps.document";
        private const string GOOGLE_SPREADSHEET_MIMETYPE = "application/vnd.google-apps.spreadsheet";
        private const string WORD_EXPORT_MIMETYPE = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        /// <summary>
        /// Set by DoGoogleDriveAuthentication to the refresh token, or to "failed" when the
        /// exchange yields none; the early returns (cancel, error redirect, missing or mismatched
        /// state) leave it unchanged.
        /// </summary>
        public static string GoogleDriveLoginCode;
        /// <summary>
        /// Listener of the most recent sign-in attempt; null until the first attempt.
        /// </summary>
        private static HttpListener authenticationListener;

        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            // Standard Base64 of the bytes; 32 bytes give 44 characters ending in one '=', so the
            // result returned is 43 characters.
            string base64 = Convert.ToBase64String(buffer);

            // Converts base64 to base64url.
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            // Strips padding.
            base64 = base64.Replace("=", "");

            return base64;
        }

        public static (string, bool) DoGoogleDriveAuthentication()
        {
            // PKCE code verifier: 32 random bytes, 43 URL-safe characters. Only its SHA-256
            // challenge goes into the browser request, while the token request sends it in clear,
            // so both must come from this same string.
            var code = GenerateBase64url(32);
            // Random state that the redirect must echo back; it is compared below to reject a
            // redirect not produced by this request.
            var state = GenerateBase64url(32);
            // Loopback URL on a port the OS just reported free; the trailing slash is required for
            // an HttpListener prefix, and the exact same string must be passed to GetTokens.
            var redirectURI = $"http://{IPAddress.Loopback}:{GenerateUnusedPort()}/";

            var http = new HttpListener();
            http.Prefixes.Add(redirectURI);
            http.Start();
            // Stored before blocking so that CancelGoogleDriveAuthentication can stop this
            // listener while GetContext waits.
            authenticationListener = http;

            // Creates the OAuth 2.0 authorization request.
            string authorizationRequest = $"{AuthorizationEndpoint}?response_type=code&scope=https://www.googleapis.com/auth/drive&redirect_uri={Uri.EscapeDataString(redirectURI)}&client_id={KeyManager.GoogleDriveClientId}&state={state}&code_challenge={base64urlencodeNoPadding(GenerateSha256(code))}&code_challenge_method={"S256"}";

            Kernel.WebBrowserService.OpenBrowser(authorizationRequest);

            HttpListenerContext ctx;
            try
            {
                // Blocks until the browser reaches the redirect URI with the consent result in its
                // query string.
                ctx = http.GetContext();
            }
            catch (HttpListenerException)
            {
                // Cancelled: the listener was stopped by CancelGoogleDriveAuthentication.
                return (string.Empty, false);
            }

            var response = ctx.Response;
            const string responseString = "<html><head><meta http-equiv='refresh' content='10;url=https://google.com'></head><body>Please return to the app.</body></html>";
            var buffer = Encoding.UTF8.GetBytes(responseString);
            response.ContentLength64 = buffer.Length;

            var responseOutput = response.OutputStream;
            // The page is written asynchronously and the listener is stopped only when that write
            // completes, while the checks below already run on the request's query.
            responseOutput.WriteAsync(buffer, 0, buffer.Length).ContinueWith((task) =>
            {
                responseOutput.Close();
                http.Stop();
            });

            // An error parameter means consent was not given; this check and the ones below return
            // (empty, false) without touching GoogleDriveLoginCode.
            if (ctx.Request.QueryString.Get("error") != null)
                return (string.Empty, false);

            if (ctx.Request.QueryString.Get("code") == null || ctx.Request.QueryString.Get("state") == null)
                return (string.Empty, false);

            string urlCode = ctx.Request.QueryString.Get("code");

            if (ctx.Request.QueryString.Get("state") != state)
                return (string.Empty, false);


            (string access, string refresh) = GetTokens(urlCode, code, redirectURI);
            //We copy and store the login code in a public static variable to reuse outside
            GoogleDriveLoginCode = string.IsNullOrEmpty(refresh) ? "failed" : refresh;

            // On success the refresh token is returned and the access token is discarded.
            return !string.IsNullOrEmpty(refresh) ? (refresh, true) : (string.Empty, false);
        }


        /// <summary>Stops the wait of <see cref="DoGoogleDriveAuthentication"/> for the browser's redirection.</summary>
        public static void CancelGoogleDriveAuthentication()
        {
            authenticationListener?.Stop();
        }

        /// <summary>
        /// Fills length bytes from the cryptographic RNG and base64url-encodes them without
        /// padding, giving ceil(4 × length / 3) characters, e.g. 32 bytes give 43.
        /// </summary>
        public static string GenerateBase64url(uint length)
        {
            var rng = new RNGCryptoServiceProvider();
            var intArray = new byte[length];
            rng.GetBytes(intArray);

            return base64urlencodeNoPadding(intArray);
        }

        public static byte[] GenerateSha256(string inputStirng)
        {
            // ASCII is enough because the verifier holds only base64url characters.
            byte[] bytes = Encoding.ASCII.GetBytes(inputStirng);
            var sha256 = new SHA256Managed();
            return sha256.ComputeHash(bytes);
        }

        public static int GenerateUnusedPort()
        {
            // Binding to port 0 makes the OS choose a free port; the listener is stopped at once
            // so the HttpListener can then take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Gets a suitable export mime type based on what is supported.
        /// </summary>
        /// <remarks>
        /// An empty string implies we could not find a suitable mime type.
        /// </remarks>
        public static string GetExportMimeType(string mimeType, IDictionary<string, string> supportedExportTypes)
        {
            // A null or empty offer leaves nothing to choose from, so an empty string is returned.
            if (supportedExportTypes == null || supportedExportTypes.Count < 1)
                return string.Empty;
            switch (mimeType)
            {
                case GOOGLE_SPREADSHEET_MIMETYPE:
                    if (supportedExportTypes.ContainsKey(EXCEL_EXPORT_MIMETYPE))
                        return EXCEL_EXPORT_MIMETYPE;
                    // When no Excel export is offered, falls back to whichever key the dictionary
                    // enumerates first.
                    return supportedExportTypes.Keys.First();

                case GOOGLE_DOCS_MIMETYPE:
                    if (supportedExportTypes.ContainsKey(WORD_EXPORT_MIMETYPE))
                        return WORD_EXPORT_MIMETYPE;
                    // Word is preferred, then plain text, then the first offered key.
                    if (supportedExportTypes.ContainsKey("text/plain"))
                        return "text/plain";
                    return supportedExportTypes.Keys.First();
            }
            // Any other source type gets an empty string, even when exports are offered.
            return string.Empty;
        }

        public static string GetExtensionFromMimeType(string mimeType)
        {
            switch (mimeType)
            {
                // Native Sheets share the Excel extension; unknown types, including other native
                // Google types, fall through to an empty string.
                case GOOGLE_SPREADSHEET_MIMETYPE:
                case EXCEL_EXPORT_MIMETYPE:
                    return ".xlsx";

                case "application/pdf":
                    return ".pdf";

                case WORD_EXPORT_MIMETYPE:
                    return ".docx";

                case "application/vnd.oasis.opendocument.text":
                    return ".odf";

                case "image/svg+xml":
                    return ".svg";

                case "text/csv":
                    return ".csv";

                case "image/jpeg":
                    return ".jpg";

                case "text/html":
                    return ".html";

                case "application/rtf":
                    return ".rtf";

                case GOOGLE_DOCS_MIMETYPE:
                case "text/plain":
                    return ".txt";

            }
            return string.Empty;
        }

        public static string ValidateGoogleDriveAccount()
        {

            // A failed or cancelled login clears GoogleDriveLoginCode and returns null.
            var loginResult = Kernel.UIService.ShowGoogleDriveAuthentication();

            if (!loginResult.Success)
            {
                GoogleDriveLoginCode = string.Empty;
                return null;
            }

            //No need for the login code if the user has successfully logged in.
            GoogleDriveLoginCode = string.Empty;

            var refreshToken = loginResult.RefreshToken;

            // Builds a client from the refresh token and the app keys to check that the token
            // connects; null is returned if it does not.
            var client = new GoogleDriveClient(refreshToken, KeyManager.GoogleDriveClientId, KeyManager.GoogleDriveSecretKey);
            if (!client.IsConnected)
                return null;

            return refreshToken;
        }

        private static (string, string) GetTokens(string code, string verifier, string redirectURI)
        {
            var url = @"https://www.googleapis.com/oauth2/v4/token";
            // Form body for the authorization_code grant: the code from the redirect, the escaped
            // redirect URI, the verifier whose hash was sent as the challenge, and the app's
            // client credentials.
            var postData = string.Format("code={0}&redirect_uri={1}&client_id={2}&code_verifier={3}&client_secret={4}" +
                                          "&scope=&grant_type=authorization_code", code, Uri.EscapeDataString(redirectURI), KeyManager.GoogleDriveClientId, verifier, KeyManager.GoogleDriveSecretKey);
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            var postBytes = Encoding.ASCII.GetBytes(postData);
            req.ContentLength = postBytes.Length;

            try
            {
                var stream = req.GetRequestStream();
                stream.Write(postBytes, 0, postBytes.Length);
                stream.Close();

                using var httpResponse = req.GetResponse();
                using var streamReader = new StreamReader(httpResponse?.GetResponseStream() ?? Stream.Null);
                var test = JsonConvert.DeserializeObject<Dictionary<string, string>>(streamReader.ReadToEnd());
                string access = test["access_token"];
                string refresh = test["refresh_token"];
                return (access, refresh);
            }
            catch (WebException ex)
            {
                // An HTTP error status with a body logs that body; any other failure logs the
                // exception. Both paths return empty tokens, which DoGoogleDriveAuthentication
                // treats as failure.
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    if (ex.Response is HttpWebResponse response)
                    {
                        using var streamReader = new StreamReader(response.GetResponseStream() ?? Stream.Null);
                        var responseText = streamReader.ReadToEnd();
                        if (!string.IsNullOrEmpty(responseText))
                        {
                            LogManager.LogSilentError(responseText, true);
                            return (string.Empty, string.Empty);
                        }
                    }
                }

                LogManager.LogSilentErrorWithoutErrorHandling(ex);
                return (string.Empty, string.Empty);
            }
        }
    }
}
