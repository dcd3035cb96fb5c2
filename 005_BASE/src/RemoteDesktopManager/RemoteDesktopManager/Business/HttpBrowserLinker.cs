/*
 * Serves a localhost HTTP endpoint through which a browser extension exchanges AES-encrypted JSON
 * messages with the application to associate, look up, fill and save web logins. StartHttp
 * registers one handler per request type and starts a listener thread. That thread's accept loop
 * passes each context to DoRequestHandler, which deserializes the request; ProcessRequest then
 * dispatches it with a fresh AES instance. Every handler except AssociateHandler calls
 * VerifyRequest before decrypting anything; VerifyRequest loads the key stored at association and
 * sets it, with the request nonce as IV, on that AES instance, and later Decrypt calls rely on
 * that state. Lookups go through SearchEntries, GetMatches and IsUrlMatching, and
 * SetResponseVerifier finally swaps the IV for a new response nonce that any later encryption
 * uses.
 */
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Plugins.Data;
using Daldevel.RemoteDesktopManager.Services;
using RemoteDesktopManager.AddOn;
using Daldevel.Utils;
using Newtonsoft.Json;
using Nager.PublicSuffix;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Convert = System.Convert;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Implements the browser linker contract on top of the application's connection services. It
    /// derives from MarshalByRefObject so an instance can be used across an application domain or
    /// remoting boundary.
    /// </summary>
    public sealed class HttpBrowserLinker : MarshalByRefObject, IHttpBrowserLinker
    {
        #region Constants

        public const string ChannelClientName = "PVMLinkerClient";

        public const string ChannelServerName = "PVMLinkerChannel";

        public const string ChannelServerPath = "PVMLinkerRemoteObject";

        private const string HttpPrefix = "http://localhost:";

        #endregion

        /// <summary>
        /// Maps the request type string sent by the extension, such as "get-logins", to the method
        /// that handles it. StartHttp fills it and StopHttp clears it. ProcessRequest treats a
        /// missing key as an unknown command.
        /// </summary>
        private readonly Dictionary<string, RequestHandler> handlers = new Dictionary<string, RequestHandler>();

        /// <summary>
        /// True only when registration is ready and the connection store in use is ready. When the
        /// private vault store is current, its readiness replaces that of the main connection
        /// service. SetLoginHandler refuses to save while this is false.
        /// </summary>
        private bool IsReady
        {
            get
            {
                if (!Kernel.RegistrationService.IsReady)
                    return false;

                var isReady = Kernel.ConnectionService.IsReady;

                if (Kernel.PrivateConnectionService.IsCurrent)
                    isReady = Kernel.PrivateConnectionService.IsReady;

                return isReady;
            }
        }

        #region IHttpBrowserLinker Members
        /// <summary>
        /// Listener thread running Run. A non-null value makes StartHttp refuse a second start;
        /// StopHttp aborts the thread and sets this back to null.
        /// </summary>
        private Thread httpThread;
        private HttpListener listener;
        /// <summary>
        /// Public suffix parser used by the RootDomain comparison. It is created on first use in
        /// IsUrlMatching and reused after that.
        /// </summary>
        private DomainParser domainParser;        
        /// <summary>
        /// Written by StopHttp and read by the accept loop and the request callbacks on other
        /// threads, hence volatile. Once set, Run leaves its loop and DoRequestHandler drops any
        /// context that completes.
        /// </summary>
        private volatile bool stopped;

        /// <summary>
        /// Saves to the current data source at the default destination; no extension flag or
        /// security check is applied here.
        /// </summary>
        public void AddConnection(Connection connection)
        {
            Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.Default);
        }

        public IEnumerable<Connection> Find(string url)
        {
            return this.SearchEntries(url);
        }

        public Connection FindConnection(Guid connectionID)
        {
            return Kernel.ConnectionService.FindConnection(connectionID);
        }

        /// <summary>
        /// Private vault support is reported only when the vault is supported and not disabled for
        /// the linker. SearchEntries applies the same two conditions when it includes private vault
        /// entries.
        /// </summary>
        public HttpBrowserLinkerCapabilities GetBrowserLinkerCapabilities()
        {
            return new HttpBrowserLinkerCapabilities()
            {
                PrivateVaultSupported = !Kernel.OptionService.Options.DisableHttpLinkerPrivateVault && Kernel.PrivateConnectionService.IsSupported
            };
        }

        /// <summary>
        /// Returns an empty array when nothing matches, the application is locked, or the selection
        /// dialog returns no entry. Otherwise it returns a two-element array holding the chosen
        /// entry's user name, then its password.
        /// </summary>
        public string[] GetUrlData(string url)
        {
            List<Connection> matches = Find(url).ToList();
            Connection submitConnection = GetSingleConnection(matches);
            if (submitConnection == null)
                return Array.Empty<string>();

            string[] data = new string[2];
            data[0] = Kernel.ConnectionService.ExtractUserName(submitConnection, true);
            data[1] = Kernel.ConnectionService.ExtractPassword(submitConnection, true);
            return data;
        }

        /// <summary>
        /// Searches every extension-enabled entry, main and private vault, and keeps those whose
        /// URLs match url.
        /// </summary>
        public IEnumerable<Connection> SearchEntries(string url)
        {
            Connection[] entries = SearchEntries();
            return GetMatches(entries, url);
        }
        
        public bool Start()
        {
            return StartHttp();
        }

        /// <summary>
        /// Returns at once when already stopped, so the listener and thread are aborted only once.
        /// </summary>
        public void Stop()
        {
            if (stopped)
                return;

            StopHttp();
        }
        #endregion

        #region Handlers
        /// <summary>
        /// Establishes a new association. The verifier must decrypt under the key carried in the
        /// request itself, since no stored key exists yet. On success the key and realm are stored
        /// under a fresh GUID. The extension must send that GUID as Id on later requests, where
        /// VerifyRequest looks the key up.
        /// </summary>
        private void AssociateHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("AssociateHandler", DebugLevel.Http);

            if (!this.TestRequestVerifier(request, aes, request.Key))
                return;

            Guid id = Guid.NewGuid();
            HttpBrowserLinkerInfoManager.AddHttpBrowserLinkerInfo(new HttpBrowserLinkerInfo()
            {
                Id = id,
                AesKey = request.Key,
                Realm = request.Realm
            });

            // The new association GUID goes back as text in Id.
            response.Id = id.ToString();
            response.Success = true;
            response.AppName = Kernel.ApplicationService.ApplicationName;
            response.Version = Kernel.SystemService.AssemblyVersion;
            response.Capabilities = GetBrowserLinkerCapabilities();

            // Kept last because it replaces the IV on aes with the new response nonce.
            this.SetResponseVerifier(response, aes);

        }

        /// <summary>
        /// Decodes the base64 text and decrypts the whole buffer with the key and IV currently set
        /// on cipher. TestRequestVerifier sets these to the association key and the request nonce,
        /// so this must run after verification. Null or empty input returns an empty string, so
        /// absent optional fields decrypt to "" instead of failing.
        /// </summary>
        private string Decrypt(string input, Aes cipher)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            byte[] ivAndData = StringUtils.DecodeBase64(input);
            using (ICryptoTransform decryptor = cipher.CreateDecryptor())
            {
                byte[] data = decryptor.TransformFinalBlock(ivAndData, 0, ivAndData.Length);
                return Encoding.UTF8.GetString(data);
            }
        }

        /// <summary>
        /// Completes one accepted context and writes the reply. While the connection service is not
        /// ready the reply is a bare 503. Otherwise the body is parsed as a JSON request and
        /// dispatched, and the response object is written as application/json. The status stays 200
        /// unless parsing or ProcessRequest sets 400.
        /// </summary>
        private void DoRequestHandler(IAsyncResult r)
        {
            // Contexts that complete after StopHttp are not answered.
            if (this.stopped)
                return;

            HttpListener l = (HttpListener)r.AsyncState;
            HttpListenerContext c = l.EndGetContext(r);
            HttpListenerRequest request = c.Request;
            HttpListenerResponse response = c.Response;

            if (Kernel.ConnectionService.IsReady)
            {
                StringWriter writer = new StringWriter();
                // A path ending in GETURLDATA, in any letter case, skips JSON handling and gets an
                // empty text/html body, because nothing has been written to writer yet.
                if (request.Url.AbsolutePath.ToUpperInvariant().EndsWith("GETURLDATA"))
                {
                    response.ContentType = "text/html";
                    byte[] b = Encoding.UTF8.GetBytes(writer.ToString());
                    response.ContentLength64 = b.Length;
                    response.OutputStream.Write(b, 0, b.Length);
                    return;
                }

                JsonSerializer serializer = NewJsonSerializer();
                HttpBrowserLinkerRequest linkerRequest = null;

                response.StatusCode = (int)HttpStatusCode.OK;
                using (JsonReader reader = new JsonTextReader(new StreamReader(request.InputStream)))
                {
                    try
                    {
                        linkerRequest = serializer.Deserialize<HttpBrowserLinkerRequest>(reader);
                    }
                    catch (JsonSerializationException ex)
                    {
                        // On malformed JSON the exception text is written with status 400 and
                        // linkerRequest stays null, so no handler runs and no JSON body follows.
                        byte[] b = Encoding.UTF8.GetBytes(ex.ToString() + string.Empty);
                        response.StatusCode = (int)HttpStatusCode.BadRequest;
                        response.ContentLength64 = b.Length;
                        response.OutputStream.Write(b, 0, b.Length);
                    }
                }

                HttpBrowserLinkerResponse resp = null;

                // ProcessRequest may set the status to 400 on its own, for unknown commands or
                // handler exceptions.
                if (linkerRequest != null)
                    resp = ProcessRequest(linkerRequest, response);

                response.ContentType = "application/json";

                if (resp != null)
                {
                    // Write to our response
                    serializer.Serialize(writer, resp);
                    byte[] b = Encoding.UTF8.GetBytes(writer.ToString());
                    response.ContentLength64 = b.Length;
                    response.OutputStream.Write(b, 0, b.Length);
                }

            }
            else
                response.StatusCode = (int)HttpStatusCode.ServiceUnavailable;

            // Both the 503 path and the processed path reach this point, where the response is
            // closed and sent.
            response.OutputStream.Close();
            response.Close();
        }

        /// <summary>
        /// Encrypts UTF-8 text with the cipher's current key and IV and returns only the base64
        /// ciphertext, with no IV attached. The receiver must therefore already know the IV; after
        /// SetResponseVerifier that IV is the response nonce.
        /// </summary>
        private string Encrypt(string input, Aes cipher)
        {
            byte[] text = Encoding.UTF8.GetBytes(input);
            byte[] enc;
            using (ICryptoTransform encryptor = cipher.CreateEncryptor())
            {
                enc = encryptor.TransformFinalBlock(text, 0, text.Length);
            }
            return StringUtils.EncodeBase64(enc);
        }

        /// <summary>
        /// Decrypts the page URL from the request, preferring SubmitUrl and falling back to Url,
        /// and returns the extension-enabled entries that match it. It then removes non-root
        /// shortcuts, children of non-root shortcuts, entries the security role check does not
        /// allow, and entries excluded by the realm rule below.
        /// </summary>
        private Connection[] FindMatchingEntries(HttpBrowserLinkerRequest r, Aes aes)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("FindMatchingEntries", DebugLevel.Http);

            string realm = null;

            List<Connection> entries = new List<Connection>();

            String url = null;
            try
            {
                // An absent SubmitUrl decrypts to an empty string, and a failing one is swallowed,
                // so either case falls through to Url.
                url = Decrypt(r.SubmitUrl, aes); //may not exists
            }
            catch
            {
            }

            try
            {
                if (string.IsNullOrEmpty(url))
                    url = Decrypt(r.Url, aes);

                // Host and port are computed only for the debug log. Any exception in this block,
                // including a failing Url decryption, returns an empty array.
                string host = GetHost(url);
                int port = GetPort(url);

                // Debug
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug($"\r\n\tRequest: {url}\r\n\tHost: {host}\r\n\tPort: {port}", DebugLevel.Http);
            }
            catch
            {
                return entries.ToArray();
            }

            // The decrypted realm is compared below with the realm stored at association; a null
            // realm disables realm filtering.
            if (r.Realm != null)
            {
                realm = Decrypt(r.Realm, aes);
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug($"FindMatchingEntries\r\realm: {realm}", DebugLevel.Http);
            }

            Connection[] array = SearchEntries();
            entries = this.GetMatches(array, url).ToList();

            List<Connection> filteredEntries = new List<Connection>();
            foreach (Connection e in entries)
            {
                if (e.IsShortcut && !e.IsShortcutRoot)
                    continue;
                if (e.Parent != null && e.Parent.IsShortcut && !e.Parent.IsShortcutRoot)
                    continue;
                if (SecurityRoleManager.CanExecute(e) != CanExecuteResult.Allow)
                    continue;
                // With a realm present, an entry is kept only if no association is stored for this
                // Id or the stored realm equals the requested one.
                var httpBrowserLinkerInfo = HttpBrowserLinkerInfoManager.GetHttpBrowserLinkerInfo(new Guid(r.Id));
                if (realm == null || httpBrowserLinkerInfo == null || httpBrowserLinkerInfo.Realm == realm)
                    filteredEntries.Add(e);
            }

            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug($"FindMatchingEntries : Found {filteredEntries.Count} entries", DebugLevel.Http);
            
            return filteredEntries.ToArray();
        }

        /// <summary>
        /// Lists every extension-enabled entry with no URL filtering, giving name, login, hex ID
        /// and HTML element names but no password. It requires the WebLogin right, a verified
        /// request and a matching application key. If any check fails, the response is returned
        /// without Success being set.
        /// </summary>
        private void GetAllLoginsHandler(HttpBrowserLinkerRequest r, HttpBrowserLinkerResponse resp, Aes aes)
        {
            if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser(), UserHasAccessMode.WebLogin))
            {
                LogManager.LogDebug("GetAllLoginsHandler: User doesn't have access to WebLogin", DebugLevel.All);
                return;
            }

            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("GetAllLoginsHandler", DebugLevel.Http);

            if (!VerifyRequest(r, aes))
                return;

            if (Decrypt(r.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
            {
                LogManager.LogDebug("GetAllLoginsHandler: Application code is different", DebugLevel.Http);

                return;
            }
            
            // GetCredentials runs once per entry below, so credential extraction and icon loading
            // are repeated for the whole list.
            Connection[] entries = SearchEntries().ToList().ToArray();
            foreach (Connection entry in entries)
            {
                string name = entry.Name;
                WebCredential webCredential = GetCredentials(entry);
                string uuid = entry.ID.ToHexString();
                HttpBrowserLinkerResponseEntry e = new HttpBrowserLinkerResponseEntry()
                {
                    Name = name,
                    Login = webCredential.Username,
                    Uuid = uuid,
                    PasswordHtmlElementName = webCredential.PasswordElementName,
                    UsernameHtmlElementName = webCredential.UsernameElementName,
                    SubmitHtmlElementName = webCredential.SubmitElementName,
                    DomainHtmlElementName = webCredential.DomainElementName,
                    CustomJavascript = webCredential.CustomJavaScript,
                    WebCustomAutoFillHtmlItem = webCredential.WebCustomAutoFillHtmlItem
                };

                resp.Entries.Add(e);
            }
            resp.Success = true;
            resp.Id = r.Id;
            SetResponseVerifier(resp, aes);
        }

        /// <summary>
        /// Returns the extra URLs an entry also accepts, read from the part of the connection that
        /// matches its type. Returns null for a null connection and for any other type.
        /// </summary>
        private EquivalentUrlItem[] GetConnectionEquivalentUrls(Connection connection)
        {
            if (connection == null)
                return null;

            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    return connection.DataEntry.EquivalentUrlItems;
                case ConnectionType.WebBrowser:
                    return connection.Web.EquivalentUrlItems;
                case ConnectionType.WebDRAC:
                    return connection.IDrac.EquivalentUrlItems;
                case ConnectionType.WebILO:
                    return connection.ILO.EquivalentUrlItems;
            }

            return null;
        }

        /// <summary>
        /// Builds the full fill data for one entry: resolved user name, password and domain, icon,
        /// the form's HTML element names, custom script, custom autofill items and a current OTP.
        /// If the connection service reports that the credentials still need resolving, an all-null
        /// WebCredential is returned and nothing is extracted.
        /// </summary>
        private WebCredential GetCredentials(Connection connection)
        {
            var comment = Kernel.ConnectionService.GetMessageOpenSessionFormBrowserExtension(connection, out bool needResolveCredential);
            if (needResolveCredential)
            {
                return new WebCredential();
            }
            // Passes the message obtained above to the data entry service before the credentials
            // are extracted.
            Kernel.DataEntryConnectionTypeService.SuppliedLoginCredentials(connection, comment);


            byte[] imageBytes = null;
            CredentialInfo credentialResolved = null;
            // Credential extraction and image loading run through ThreadManager.Invoke; the locals
            // are read only after the call returns.
            ThreadManager.Invoke(() =>
            {
                credentialResolved = Kernel.ConnectionService.ExtractCredentials(connection, true, true);
                var image = Kernel.ImageService.GetLargeImage(connection);
                imageBytes = Kernel.ImageService.GetImageBytes(image);
            }, false);

            WebCredential credential = new WebCredential();
            if (imageBytes != null)
            {
                credential.Icon = Convert.ToBase64String(imageBytes);
            }
            // A null credential result or empty values become empty strings, so these three fields
            // are never null here.
            credential.Username = string.IsNullOrEmpty(credentialResolved?.UserName) ? string.Empty : credentialResolved?.UserName;
            credential.Password = string.IsNullOrEmpty(credentialResolved?.Password) ? string.Empty : credentialResolved?.Password;
            credential.Domain = string.IsNullOrEmpty(credentialResolved?.Domain) ? string.Empty : credentialResolved?.Domain;
            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    // Credential entries that include a Web connection type use the Web-specific
                    // element names and OTP element. Other entries use the generic names and an
                    // empty OTP element name.
                    var isWebBased = connection.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.Web);
                    credential.UsernameElementName = isWebBased ? connection.DataEntry.WebUsernameHtmlElementName : connection.DataEntry.UsernameHtmlElementName;
                    credential.PasswordElementName = isWebBased ? connection.DataEntry.WebPasswordHtmlElementName : connection.DataEntry.PasswordHtmlElementName;
                    credential.SubmitElementName = isWebBased ? connection.DataEntry.WebSubmitHtmlElementName : connection.DataEntry.SubmitHtmlElementName;
                    credential.DomainElementName = isWebBased ? connection.DataEntry.WebDomainHtmlElementName : connection.DataEntry.DomainHtmlElementName;
                    credential.CustomJavaScript = connection.DataEntry.CustomJavaScript;
                    credential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.DataEntry.CustomAutoFillHtmlItems);
                    credential.OtpHtmlElementName = isWebBased ? connection.DataEntry.WebOTPHtmlElementName : String.Empty;
                    credential.Otp = GetOtpCode(connection.DataEntry);
                    break;
                case ConnectionType.WebBrowser:
                    credential.UsernameElementName = connection.Web.UserNameControlId;
                    credential.PasswordElementName = connection.Web.PasswordControlId;
                    credential.SubmitElementName = connection.Web.SubmitControlId;
                    credential.DomainElementName = connection.Web.DomainControlId;
                    credential.CustomJavaScript = connection.Web.CustomJavaScript;
                    credential.OtpHtmlElementName = connection.Web.OTPControlId;
                    credential.Otp = GetOtpCode(connection.Web);
                    credential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.Web.CustomAutoFillHtmlItems);
                    break;
                case ConnectionType.WebDRAC:
                    credential.UsernameElementName = connection.IDrac.UserNameControlId;
                    credential.PasswordElementName = connection.IDrac.PasswordControlId;
                    credential.SubmitElementName = connection.IDrac.SubmitControlId;
                    credential.DomainElementName = connection.IDrac.DomainControlId;
                    credential.CustomJavaScript = connection.IDrac.CustomJavaScript;
                    credential.OtpHtmlElementName = connection.IDrac.OTPControlId;
                    credential.Otp = GetOtpCode(connection.IDrac);
                    credential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.IDrac.CustomAutoFillHtmlItems);
                    break;
                case ConnectionType.WebILO:
                    credential.UsernameElementName = connection.ILO.UserNameControlId;
                    credential.PasswordElementName = connection.ILO.PasswordControlId;
                    credential.SubmitElementName = connection.ILO.SubmitControlId;
                    credential.DomainElementName = connection.ILO.DomainControlId;
                    credential.CustomJavaScript = connection.ILO.CustomJavaScript;
                    credential.OtpHtmlElementName = connection.ILO.OTPControlId;
                    credential.Otp = GetOtpCode(connection.ILO);
                    credential.WebCustomAutoFillHtmlItem = GetWebCustomAutoFillHtmlItem(connection.ILO.CustomAutoFillHtmlItems);
                    break;
            }

            return credential;
        }

        /// <summary>
        /// Returns the full credentials, password and OTP included, for one entry chosen by ID.
        /// r.Uuid is read here as plain hex, not decrypted. Variables are applied to the entry
        /// before extraction, and a null result ends the request without Success.
        /// </summary>
        private void GetCredentialsHandler(HttpBrowserLinkerRequest r, HttpBrowserLinkerResponse resp, Aes aes)
        {
            if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser(), UserHasAccessMode.WebLogin))
            {
                LogManager.LogDebug("GetCredentialsHandler: User doesn't have access to WebLogin", DebugLevel.All);
                return;
            }


            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("GetCredentialsHandler", DebugLevel.Http);

            if (!this.VerifyRequest(r, aes))
                return;

            if (!(this.Decrypt(r.ApplicationKey, aes) == Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey))
            {
                LogManager.LogDebug("GetCredentialsHandler: Application code is different", DebugLevel.Http);
               
                return;
            }

            Connection connection = FindConnection(StringUtils.FromHexString(r.Uuid));           

            Connection resolvedConnection = null;
            ThreadManager.Invoke(() =>
            {
                resolvedConnection = VariableManager.ApplyVariables(true, false, connection);
            }, false);



            if (resolvedConnection == null)
            {
                return;
            }

            WebCredential webCredential = GetCredentials(resolvedConnection);
            string uuid = resolvedConnection.ID.ToHexString();
            string name = resolvedConnection.Name;

            
            HttpBrowserLinkerResponseEntry e = new HttpBrowserLinkerResponseEntry
            {
                Name = name,
                Icon = webCredential.Icon,
                Login = webCredential.Username,
                Password = webCredential.Password,
                Otp = webCredential.Otp,
                Uuid = uuid,
                UsernameHtmlElementName = webCredential.UsernameElementName,
                SubmitHtmlElementName = webCredential.SubmitElementName,
                PasswordHtmlElementName = webCredential.PasswordElementName,
                DomainHtmlElementName = webCredential.DomainElementName,
                OtpHtmlElementName = webCredential.OtpHtmlElementName,
                Domain = webCredential.Domain,
                CustomJavascript = webCredential.CustomJavaScript,
                WebCustomAutoFillHtmlItem = webCredential.WebCustomAutoFillHtmlItem
            };
            

            resp.Entries.Add(e);

            resp.Success = true;
            resp.Id = r.Id;
            // SetResponseVerifier replaces the IV before the loop below runs. The encrypted fields
            // therefore use the response nonce as IV, and the extension can decrypt them with its
            // key and that nonce.
            this.SetResponseVerifier(resp, aes);


            // Only name, login, ID, password, OTP and the autofill item fields are encrypted.
            // Element names, domain, icon and script are sent as produced.
            foreach (var entry in resp.Entries)
            {
                entry.Name = Encrypt(entry.Name, aes);
                entry.Login = Encrypt(entry.Login, aes);
                entry.Uuid = Encrypt(entry.Uuid, aes);
                entry.Password = Encrypt(entry.Password, aes);
                entry.Otp = Encrypt(entry.Otp, aes);
                if (entry.WebCustomAutoFillHtmlItem != null)
                {
                    foreach (var ietm in entry.WebCustomAutoFillHtmlItem)
                    {
                        ietm.FormID = Encrypt(ietm.FormID, aes);
                        ietm.HtmlControlID = Encrypt(ietm.HtmlControlID, aes);
                        ietm.InputType = Encrypt(ietm.InputType, aes);
                        ietm.Name = Encrypt(ietm.Name, aes);
                        ietm.Value = Encrypt(ietm.Value, aes);
                    }
                }
            }
        }

        private string GetHost(string url)
        {
            Uri.TryCreate(url, UriKind.Absolute, out var a);
            if (a == null)
                return url; // thats seems to be a bug with firefox but could be other browser

            if (a.HostNameType == UriHostNameType.Unknown)
                return url.Split(':')[0];

            return a.Host;
        }

        /// <summary>
        /// Reports only how many entries match the request URL, after request verification and the
        /// application key check. No credentials are extracted.
        /// </summary>
        private void GetLoginsCountHandler(HttpBrowserLinkerRequest r, HttpBrowserLinkerResponse resp, Aes aes)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("GetLoginsCountHandler", DebugLevel.Http);

            if (!this.VerifyRequest(r, aes))
                return;

            if (!(this.Decrypt(r.ApplicationKey, aes) == Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey))
            {
                LogManager.LogDebug("GetLoginsCountHandler: Application code is different", DebugLevel.Http);
                
                return;
            }

            resp.Success = true;
            resp.Id = r.Id;
            Connection[] array = this.FindMatchingEntries(r, aes);
            resp.Count = array != null ? array.Length : 0;
            this.SetResponseVerifier(resp, aes);
        }

        /// <summary>
        /// Returns at most one entry, with its password, for the request URL. GetSingleConnection
        /// narrows several matches by asking the user to pick one. It returns null when the
        /// application is locked or no entry is picked; in that case no entry is added and Success
        /// stays unset.
        /// </summary>
        private void GetLoginsHandler(HttpBrowserLinkerRequest r, HttpBrowserLinkerResponse resp, Aes aes)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("GetLoginsHandler", DebugLevel.Http);

            if (!this.VerifyRequest(r, aes))
                return;


            if (Decrypt(r.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
            {
                LogManager.LogDebug("GetLoginsHandler: Application code is different", DebugLevel.Http);

                return;
            }

            Connection[] entries = this.FindMatchingEntries(r, aes);
            var entry = GetSingleConnection(entries);
            if (entry == null)
            {
                entries = Array.Empty<Connection>();
            }
            else
            {
                entries = new Connection[] { entry };
            }

            if (entries.Length > 0)
            {
                foreach (Connection e in entries)
                {
                    string name = e.Name;
                    // These fields go into the response as extracted; no Encrypt pass follows in
                    // this handler.
                    WebCredential webCredential = GetCredentials(e);
                    string uuid = e.ID.ToHexString();
                    HttpBrowserLinkerResponseEntry h = new HttpBrowserLinkerResponseEntry()
                    {
                        Name = name,
                        Login = webCredential.Username,
                        Password = webCredential.Password,
                        Uuid = uuid,
                        UsernameHtmlElementName = webCredential.UsernameElementName,
                        SubmitHtmlElementName = webCredential.SubmitElementName,
                        PasswordHtmlElementName = webCredential.PasswordElementName,
                        DomainHtmlElementName = webCredential.DomainElementName,
                        Domain = webCredential.Domain,
                        CustomJavascript = webCredential.CustomJavaScript,
                    };
                    resp.Entries.Add(h);
                }
                if (entries.Length > 0)
                {
                    List<string> list = new List<string>();
                    foreach (HttpBrowserLinkerResponseEntry entry2 in resp.Entries)
                    {
                        if (list.IndexOf(entry2.Name) < 0)
                            list.Add(entry2.Name);
                    }
                }

                resp.Success = true;
                resp.Id = r.Id;
                this.SetResponseVerifier(resp, aes);
            }
        }

        /// <summary>
        /// Picks the URL field that matches the entry's type; Credential entries use their data
        /// entry URL. Returns empty for a null connection and for other types.
        /// </summary>
        private string GetMainUrl(Connection connection)
        {
            if (connection == null)
                return string.Empty;

            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    return connection.DataEntry.Url;
                case ConnectionType.WebBrowser:
                    return connection.WebBrowserUrl;
                case ConnectionType.WebDRAC:
                    return connection.IDrac.Url;
                case ConnectionType.WebILO:
                    return connection.ILO.Url;
            }

            return string.Empty;
        }

        /// <summary>
        /// For Credential entries the first connection type info decides: Account uses the account
        /// compare type, anything else the web one. DomainName is the fallback for null and for
        /// other types.
        /// </summary>
        private BrowserExtensionLinkerCompareType GetMainUrlCompareType(Connection connection)
        {
            if (connection == null)
                return BrowserExtensionLinkerCompareType.DomainName;

            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    return connection.DataEntry.ConnectionTypeInfos[0].DataEntryConnectionType == DataEntryConnectionType.Account
                        ? connection.DataEntry.BrowserExtensionLinkerCompareTypeAccount
                        :
                        connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb;
                case ConnectionType.WebBrowser:
                    return connection.Web.BrowserExtensionLinkerCompareType;
                case ConnectionType.WebDRAC:
                    return connection.IDrac.BrowserExtensionLinkerCompareType;
                case ConnectionType.WebILO:
                    return connection.ILO.BrowserExtensionLinkerCompareType;
            }

            return BrowserExtensionLinkerCompareType.DomainName;
        }

        /// <summary>
        /// Follows the same Account-versus-Web choice as GetMainUrlCompareType. An empty result
        /// lets IsUrlMatching use the entry URL as the pattern.
        /// </summary>
        private string GetMainUrlRegex(Connection connection)
        {
            if (connection == null)
                return string.Empty;

            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    return connection.DataEntry.ConnectionTypeInfos[0].DataEntryConnectionType == DataEntryConnectionType.Account
                        ? connection.DataEntry.RegularExpression
                        :
                        connection.DataEntry.WebRegularExpression;
                case ConnectionType.WebBrowser:
                    return connection.Web.RegularExpression;
                case ConnectionType.WebDRAC:
                    return connection.IDrac.RegularExpression;
                case ConnectionType.WebILO:
                    return connection.ILO.RegularExpression;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the entries whose main URL matches url under the entry's compare type, or
        /// failing that one of its equivalent URLs. url is lowercased first, and an empty url or
        /// host returns an empty array. Variables are applied to each entry only for the
        /// comparison; the unresolved original is what is returned.
        /// </summary>
        private Connection[] GetMatches(Connection[] entries, string url)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug($"GetMatches: {entries.Length} entries", DebugLevel.Http);

            if (string.IsNullOrEmpty(url))
                return new Connection[0];

            url = url.ToLower();
            
            string host = this.GetHost(url);
            if (string.IsNullOrEmpty(host))
                return new Connection[0];

            List<Connection> matchingConnections = new List<Connection>();

            // The whole scan runs inside one ThreadManager.Invoke, and matchingConnections is read
            // only after that call returns.
            ThreadManager.Invoke(() =>
            {
                foreach (Connection c in entries)
                {
                    var resolvedConnection = VariableManager.ApplyVariables(true, false, c);
                    if (IsUrlMatching(url, GetMainUrl(resolvedConnection), GetMainUrlCompareType(resolvedConnection), GetMainUrlRegex(resolvedConnection)))
                    {
                        matchingConnections.Add(c);
                    }
                    else if (IsEquivalentUrlMatching(url, GetConnectionEquivalentUrls(resolvedConnection)))
                    {
                        matchingConnections.Add(c);
                    }
                }
            }, false);

            return matchingConnections.ToArray();
        }

        private int GetNotificationTime()
        {
            return 5000;
        }

        /// <summary>
        /// Returns an empty string unless OTP generation reports success, so a failed generation
        /// never yields a code.
        /// </summary>
        private string GetOtpCode(IWebConnection webConnection)
        {
            var otp = OtpHelper.Generate(webConnection);

            if (otp == null || otp.Status != OTPResultStatus.Success)
                return string.Empty;

            return otp.Code;
        }

        private int GetPort(string url)
        {
            Uri.TryCreate(url, UriKind.Absolute, out var a);
            if (a == null)
                return BusinessManager.HelperService.ExtractPort(url, -1);

            if (a.HostNameType == UriHostNameType.Unknown)
                return BusinessManager.HelperService.ExtractPort(url, -1);

            if (a.IsDefaultPort)
                return -1;

            return a.Port;
        }

        /// <summary>
        /// Builds a light credential for listing: only the icon and the processed user name are
        /// filled, and password, domain, OTP and all element names are empty. Credential entries
        /// are processed as the Web type, all others with None.
        /// </summary>
        private WebCredential GetPreCredentials(Connection connection)
        {
            WebCredential credential = new WebCredential();
            byte[] imageBytes = null;
            ThreadManager.Invoke(() =>
            {
                var image = Kernel.ImageService.GetLargeImage(connection);
                imageBytes = Kernel.ImageService.GetImageBytes(image);
            }, false);

            if (imageBytes != null)
            {
                credential.Icon = Convert.ToBase64String(imageBytes);
            }
            CredentialInfo credentialInfo;
            if (connection.ConnectionType == ConnectionType.Credential)
            {
                credentialInfo = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.Web);
            }
            else
            {
                credentialInfo = CredentialTypeManager.GetProcessedCredentials(connection, DataEntryConnectionType.None);
            }
            credential.Username = string.IsNullOrEmpty(credentialInfo.UserName) ? string.Empty : credentialInfo.UserName;
            credential.Password = string.Empty;
            credential.Domain = string.Empty;
            credential.Otp = String.Empty;
            credential.OtpHtmlElementName = string.Empty;
            credential.UsernameElementName = string.Empty;
            credential.PasswordElementName = string.Empty;
            credential.SubmitElementName = string.Empty;
            credential.DomainElementName = string.Empty;
            credential.CustomJavaScript = string.Empty;
            return credential;
        }

        /// <summary>
        /// Returns null when the application is locked or the list is empty. A single connection is
        /// returned directly. Several open the selection dialog on the UI thread, and the user's
        /// choice is returned. Every non-null result is logged as credentials sent to the plugin.
        /// </summary>
        private Connection GetSingleConnection(IEnumerable<Connection> connections)
        {
            if (Kernel.LockService.IsLocked)
                return null;

            connections = connections.ToList();

            var connectionsArray = connections.ToArray();

            var length = connectionsArray.Count();

            if (length == 0)
            {
                return null;
            }

            Connection output = null;
            if (length == 1)
            {
                output = connections.First();
                LogManager.LogCredentialsSentToPlugin(output, true);
                return output;
            }
            Kernel.UIService.Invoke(() =>
            {
                output = Kernel.UIService.ShowSelectEntry(connectionsArray);
            });
            if (output != null)
            {
                LogManager.LogCredentialsSentToPlugin(output, true);
            }

            return output;
        }

        private string GetURLWithoutPath(string url)
        {
            Uri.TryCreate(url, UriKind.Absolute, out var a);
            if (a == null)
                return url; // thats seems to be a bug with firefox but could be other browser

            if (a.HostNameType == UriHostNameType.Unknown)
                return url;

            return a.GetLeftPart(UriPartial.Authority);
        }


        /// <summary>
        /// Resolves autofill items by attaching them to a temporary WebBrowser connection instance
        /// and letting the web browser service resolve them. Each non-null item is then copied into
        /// the wire type with its resolved value. The temporary connection is not saved here.
        /// </summary>
        private WebCredentialCustomAutoFillHtmlItem[] GetWebCustomAutoFillHtmlItem(WebCustomAutoFillHtmlItem[] webCustomAutoFillHtmlItems)
        {
            var connection = Kernel.ConnectionService.CreateConnectionDynamicInstance(ConnectionType.WebBrowser);
            connection.Web.CustomAutoFillHtmlItems = webCustomAutoFillHtmlItems;
            ThreadManager.Invoke(() =>
            {
                Kernel.WebBrowserService.ResolveCustomAutoFillSettings(connection);
            }, false);
            var customAutoFillHtmlItems = new List<WebCredentialCustomAutoFillHtmlItem>();
            foreach (var ietm in connection.Web.CustomAutoFillHtmlItems)
            {
                if (ietm != null)
                {
                    WebCredentialCustomAutoFillHtmlItem webCustomAutoFillHtmlItem = new WebCredentialCustomAutoFillHtmlItem();
                    webCustomAutoFillHtmlItem.FormID = ietm.FormID;
                    webCustomAutoFillHtmlItem.HtmlControlID = ietm.HtmlControlID;
                    webCustomAutoFillHtmlItem.InputType = ietm.InputType;
                    webCustomAutoFillHtmlItem.Name = ietm.Name;
                    webCustomAutoFillHtmlItem.Value = ietm.GetResolvedValue();
                    customAutoFillHtmlItems.Add(webCustomAutoFillHtmlItem);
                }
            }
            return customAutoFillHtmlItems.ToArray();
        }
        /// <summary>
        /// Lists all entries that match the request URL for the extension's picker. Each entry
        /// carries its icon and user name but an empty password, with MustRetrievePassword set;
        /// GetCredentialsHandler serves the full credentials by ID. Entries whose variable
        /// resolution returns null are skipped, and with no matches Success stays unset.
        /// </summary>
        private void GetWebLoginsHandler(HttpBrowserLinkerRequest r, HttpBrowserLinkerResponse resp, Aes aes)
        {
            if (!SecurityManager.UserHasAccess(SecurityManager.GetCurrentLoggedInUser(), UserHasAccessMode.WebLogin))
            {
                LogManager.LogDebug("GetWebLoginsHandler: User doesn't have access to WebLogin", DebugLevel.All);
                return;
            }
           

            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("GetWebLoginsHandler", DebugLevel.Http);

            if (!this.VerifyRequest(r, aes))
                return;

            if (Decrypt(r.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
            {
                LogManager.LogDebug("GetWebLoginsHandler: Application code is different", DebugLevel.Http);

                return;
            }

            Connection[] array = this.FindMatchingEntries(r, aes);
            if (array.Length > 0)
            {
                foreach (Connection entry in array)
                {
                    Connection resolvedEntry = null;
                    ThreadManager.Invoke(() =>
                    {
                        resolvedEntry = VariableManager.ApplyVariables(true, false, entry);
                    }, false);
                    if (resolvedEntry != null)
                    {
                        string name = resolvedEntry.Name;
                        WebCredential webCredential = this.GetPreCredentials(resolvedEntry);
                        string uuid = resolvedEntry.ID.ToHexString();
                        HttpBrowserLinkerResponseEntry h = new HttpBrowserLinkerResponseEntry()
                        {
                            Name = name,
                            Icon = webCredential.Icon,
                            Login = webCredential.Username,
                            Password = webCredential.Password,
                            Otp = webCredential.Otp,
                            Uuid = uuid,
                            UsernameHtmlElementName = webCredential.UsernameElementName,
                            SubmitHtmlElementName = webCredential.SubmitElementName,
                            PasswordHtmlElementName = webCredential.PasswordElementName,
                            DomainHtmlElementName = webCredential.DomainElementName,
                            OtpHtmlElementName = webCredential.OtpHtmlElementName,
                            Domain = webCredential.Domain,
                            CustomJavascript = webCredential.CustomJavaScript,
                            WebCustomAutoFillHtmlItem = webCredential.WebCustomAutoFillHtmlItem,
                            MustRetrievePassword = true
                        };
                        resp.Entries.Add(h);
                    }
                }
                if (array.Length > 0)
                {
                    List<string> list = new List<string>();
                    foreach (HttpBrowserLinkerResponseEntry entry2 in resp.Entries)
                    {
                        if (list.IndexOf(entry2.Name) < 0)
                            list.Add(entry2.Name);
                    }
                }

                resp.Success = true;
                resp.Id = r.Id;
                this.SetResponseVerifier(resp, aes);

                // As in GetCredentialsHandler, encryption runs after SetResponseVerifier, so these
                // fields are encrypted under the response nonce.
                foreach (var entry in resp.Entries)
                {
                    entry.Name = Encrypt(entry.Name, aes);
                    entry.Login = Encrypt(entry.Login, aes);
                    entry.Uuid = Encrypt(entry.Uuid, aes);
                    entry.Password = Encrypt(entry.Password, aes);
                    entry.Otp = Encrypt(entry.Otp, aes);
                    if (entry.WebCustomAutoFillHtmlItem != null)
                    {
                        foreach (var ietm in entry.WebCustomAutoFillHtmlItem)
                        {
                            ietm.FormID = Encrypt(ietm.FormID, aes);
                            ietm.HtmlControlID = Encrypt(ietm.HtmlControlID, aes);
                            ietm.InputType = Encrypt(ietm.InputType, aes);
                            ietm.Name = Encrypt(ietm.Name, aes);
                            ietm.Value = Encrypt(ietm.Value, aes);
                        }
                    }
                }

                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug($"GetWebLoginsHandler : response {resp.Entries.Count} entries", DebugLevel.Http);
            }

        }

        /// <summary>
        /// Returns true on the first equivalent URL that matches under its own compare type. No
        /// main regex is passed, so regex compare types use that item's URL as the pattern.
        /// </summary>
        private bool IsEquivalentUrlMatching(string url, EquivalentUrlItem[] equivalentUrlItems)
        {
            foreach (var e in equivalentUrlItems)
            {
                if (IsUrlMatching(url, e.Url, e.CompareType))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the request URL with an entry URL according to the compare type. For the two
        /// regex types, a non-empty mainRegex replaces sessionUrl as the pattern. The request URL
        /// arrives lowercased from GetMatches, while sessionUrl is used as stored, which matters
        /// for StartsWith and ExactMatch.
        /// </summary>
        private bool IsUrlMatching(string urlRequest, string sessionUrl, BrowserExtensionLinkerCompareType browserExtensionLinkerCompareType, string mainRegex = "")
        {
            string host;
            switch (browserExtensionLinkerCompareType)
            {
                case BrowserExtensionLinkerCompareType.DomainName:
                    var wildcardUrls = sessionUrl.Split(';').Where(url => !url.StartsWith("+") && !url.StartsWith("-")).ToArray();
                    var forcedUrls = sessionUrl.Split(';').Where(url => url.StartsWith("+")).Select(c => c.Substring(1)).ToArray();
                    var ignoredUrls = sessionUrl.Split(';').Where(url => url.StartsWith("-")).Select(c => c.Substring(1)).ToArray();
                    host = GetHost(urlRequest);
                    int port = GetPort(urlRequest);
                    bool match = false;
                    foreach (var url in wildcardUrls)
                    {

                        if (host == GetHost(url) && port == GetPort(url))
                        {
                            if (forcedUrls.Length > 0)
                            {
                                // A host match whose '+' or '-' condition fails returns false at
                                // once, even if a later plain item would also match.
                                if (forcedUrls.Any(exactPart => !urlRequest.Contains(exactPart)))
                                {
                                    return false;
                                }
                            }
                            if (ignoredUrls.Length > 0)
                            {
                                if (ignoredUrls.Any(urlRequest.Contains))
                                {
                                    return false;
                                }
                            }
                            match = true;
                        }
                    }

                    if (match)
                        return true;


                    break;
                case BrowserExtensionLinkerCompareType.RootDomain:
                    try
                    {
                        // The parser reads public_suffix_list.dat from the application directory,
                        // and the result is cached in the field.
                        if (domainParser == null)
                        {
                            domainParser = new DomainParser(
                                new FileTldRuleProvider(
                                    FileUtils.Combine(Kernel.FileService.ApplicationDirectory, "public_suffix_list.dat")));
                        }

                        bool isMatching = domainParser.Get(urlRequest?.Replace("http://", string.Empty).Replace("https://", string.Empty)).RegistrableDomain ==
                                domainParser.Get(sessionUrl?.Replace("http://", string.Empty).Replace("https://", string.Empty)).RegistrableDomain;
                        return isMatching;
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case BrowserExtensionLinkerCompareType.RegularExpression:
                    string onlyUrlRegex = sessionUrl;
                    host = this.GetHost(urlRequest);
                    if (!string.IsNullOrEmpty(mainRegex))
                    {
                        onlyUrlRegex = mainRegex;
                    }
                    return Regex.IsMatch(host, onlyUrlRegex);
                case BrowserExtensionLinkerCompareType.FullUrlRegularExpression:
                    string urlRegex = sessionUrl;
                    if (!string.IsNullOrEmpty(mainRegex))
                    {
                        urlRegex = mainRegex;
                    }
                    // Tests the whole lowercased request URL, path and query included.
                    return Regex.IsMatch(urlRequest, urlRegex);
                case BrowserExtensionLinkerCompareType.DomainAndPort:
                    // Requires the same host and the same port, with default ports normalised to
                    // -1 by GetPort.
                    return GetHost(urlRequest) == GetHost(sessionUrl) && GetPort(urlRequest) == GetPort(sessionUrl);
                case BrowserExtensionLinkerCompareType.StartsWith:
                    return urlRequest.StartsWith(sessionUrl);
                case BrowserExtensionLinkerCompareType.ExactMatch:
                    return sessionUrl == urlRequest;
                case BrowserExtensionLinkerCompareType.NeverMatch:
                    return false;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Omits null and default-valued members when writing, so response fields a handler did not
        /// set are not serialized.
        /// </summary>
        private JsonSerializer NewJsonSerializer()
        {
            return JsonSerializer.Create(new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// Runs the handler registered for the request type with a new AES instance in CBC mode
        /// with PKCS7 padding; the key and IV are set later, when the handler verifies the request.
        /// Null or unknown types, and exceptions thrown by the handler, put an error text in the
        /// result and set status 400. The result is returned in every case for serialization.
        /// </summary>
        private HttpBrowserLinkerResponse ProcessRequest(HttpBrowserLinkerRequest r, HttpListenerResponse resp)
        {
            HttpBrowserLinkerResponse result = new HttpBrowserLinkerResponse(r.RequestType);
            using (AesManaged aes = new AesManaged())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                RequestHandler value;
                if (r.RequestType == null || !this.handlers.TryGetValue(r.RequestType, out value))
                    value = null;
                if (value != null)
                {
                    try
                    {
                        value(r, result, aes);
                    }
                    catch (Exception ex)
                    {
                        // The full exception text goes back to the client in Error.
                        result.Error = ex.ToString() + string.Empty;
                        resp.StatusCode = 400;
                    }
                }
                else
                {
                    result.Error = "Unknown command: " + r.RequestType;
                    resp.StatusCode = 400;
                }
            }
            return result;
        }

        /// <summary>
        /// Asks the UI service to refresh through ThreadManager after an entry is saved.
        /// </summary>
        private void RefreshView()
        {
            ThreadManager.Invoke(() =>
            {
                Kernel.UIService.RefreshView();
            }, false);
        }

        /// <summary>
        /// Collects the main connections with their sub-connections, adds the private vault ones
        /// when the vault is supported and not disabled for the linker, then keeps only
        /// extension-enabled entries.
        /// </summary>
        private Connection[] SearchEntries()
        {
            List<Connection> list = Kernel.ConnectionService.ConnectionWithSubConnections.ToList();
            if (!Kernel.OptionService.Options.DisableHttpLinkerPrivateVault
                && Kernel.PrivateConnectionService.IsSupported)
                list = list.Concat(Kernel.PrivateConnectionService.ConnectionWithSubConnections).ToList();

            return this.SearchEntries(list);
        }

        /// <summary>
        /// An entry qualifies when its type's browser extension flag is on. A Credential entry
        /// qualifies through the Web flag when it has a Web type, or through the account flag when
        /// it has an Account type. Other connection types are never returned.
        /// </summary>
        private Connection[] SearchEntries(IEnumerable<Connection> list)
        {
            return list.Where(c =>
            {
                if (c.ConnectionType == ConnectionType.Credential && c.DataEntry.ConnectionTypes.Any(ct => ct.DataEntryConnectionType == DataEntryConnectionType.Web) && c.DataEntry.WebEnableWebBrowserExtension)
                    return true;

                if (c.ConnectionType == ConnectionType.Credential && c.DataEntry.ConnectionTypes.Any(ct => ct.DataEntryConnectionType == DataEntryConnectionType.Account) && c.DataEntry.EnableWebBrowserExtension)
                    return true;

                if (c.ConnectionType == ConnectionType.WebBrowser && c.Web.EnableWebBrowserExtension)
                    return true;

                if (c.ConnectionType == ConnectionType.WebILO && c.ILO.EnableWebBrowserExtension)
                    return true;

                if (c.ConnectionType == ConnectionType.WebDRAC && c.IDrac.EnableWebBrowserExtension)
                    return true;

                return false;
            }).ToArray();
        }

        /// <summary>
        /// Generates a new random IV, publishes it base64-encoded as Nonce, and sets Verifier to
        /// that nonce string encrypted with the association key under that IV. The new IV stays on
        /// aes, so anything encrypted after this call uses the nonce as IV.
        /// </summary>
        private void SetResponseVerifier(HttpBrowserLinkerResponse response, Aes aes)
        {
            aes.GenerateIV();
            response.Nonce = StringUtils.EncodeBase64(aes.IV);
            response.Verifier = Encrypt(response.Nonce, aes);
        }

        /// <summary>
        /// Proves the sender holds key: the base64 Verifier, decrypted with key and with the
        /// request Nonce as IV, must equal the Nonce text. Setting aes.Key and aes.IV here is a
        /// side effect that the handlers' later Decrypt calls rely on. An empty key returns false,
        /// as does a CryptographicException such as bad padding from a wrong key.
        /// </summary>
        private bool TestRequestVerifier(HttpBrowserLinkerRequest r, Aes aes, string key)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("TestRequestVerifier", DebugLevel.Http);

            if (string.IsNullOrEmpty(key))
                return false;

            bool b = false;
            byte[] ivAndData = StringUtils.DecodeBase64(r.Verifier);

            aes.Key = StringUtils.DecodeBase64(key);
            aes.IV = StringUtils.DecodeBase64(r.Nonce);
            using (ICryptoTransform encryptor = aes.CreateDecryptor())
            {
                try
                {
                    byte[] data = encryptor.TransformFinalBlock(ivAndData, 0, ivAndData.Length);
                    b = Encoding.UTF8.GetString(data) == r.Nonce;
                }
                catch (CryptographicException)
                {
                    // Eat it, since the VerifyRequest is there to ensure if it fails in anyway it will just reject the message
                }
            }
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug($"TestRequestVerifier:{b}", DebugLevel.Http);

            return b;
        }

        /// <summary>
        /// Rejects requests while the application is locked or when Id names no stored association,
        /// then checks the verifier with the stored key. A malformed Id makes the Guid constructor
        /// throw, which ProcessRequest reports as a 400 error.
        /// </summary>
        private bool VerifyRequest(HttpBrowserLinkerRequest r, Aes c)
        {
            if (Kernel.LockService.IsLocked)
            {
                LogManager.LogDebug("Application is locked", DebugLevel.Http);
                return false;
            }

            HttpBrowserLinkerInfo httpBrowserLinkerInfo = HttpBrowserLinkerInfoManager.GetHttpBrowserLinkerInfo(new Guid(r.Id));
            if (httpBrowserLinkerInfo == null)
            {
                LogManager.LogDebug("The data source is not link to the http browser linker", DebugLevel.Http);
                return false;
            }
            return this.TestRequestVerifier(r, c, httpBrowserLinkerInfo.AesKey);
        }

        #endregion

        #region Http Listener
        /// <summary>
        /// Callback for BeginGetContext that keeps exceptions away from the listener thread.
        /// HttpListenerException and ThreadAbortException, seen during shutdown, are ignored; any
        /// other exception is shown to the user as an error message.
        /// </summary>
        private void RequestHandler(IAsyncResult r)
        {
            try
            {
                this.DoRequestHandler(r);
            }
            catch (HttpListenerException)
            {
                // Thrown when application is closing the HttpListener
            }
            catch (ThreadAbortException)
            {
                //Thrown when application is ending
            }
            catch (Exception ex)
            {
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.RequestHandlerFailed + ex.ToString());
            }
        }

        /// <summary>
        /// Accept loop on the listener thread: it starts one asynchronous accept and waits for it
        /// to complete before starting the next, until stopped is set. An error in one iteration is
        /// logged, and an HttpListenerException is also shown to the user; the loop continues in
        /// both cases.
        /// </summary>
        private void Run()
        {
            try
            {
                while (!this.stopped)
                {
                    try
                    {
                        // The listener is passed as state so DoRequestHandler can call
                        // EndGetContext on it.
                        IAsyncResult result = listener.BeginGetContext(this.RequestHandler, listener);

                        result.AsyncWaitHandle.WaitOne();
                        result.AsyncWaitHandle.Close();
                    }
                    catch (Exception ex)
                    {
                        if (ex is HttpListenerException)
                        {
                            Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToPprocessRequest + ex.ToString());
                        }
                        LogManager.LogDebug(ex, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex, false, true);
            }
        }
        /// <summary>
        /// Records that an entry's credentials were used. After the add permission, request
        /// verification and application key checks, it decrypts the hex Uuid into a GUID and
        /// touches that entry's login credentials. No response field is set.
        /// </summary>
        private void SetCredentialLogHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response,
            Aes aes)
        {
            if (!SecurityManager.AllowAdd)
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("SetCredentialLogHandler: Cancelled", DebugLevel.Http);

                return;
            }

            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("SetCredentialLogHandler", DebugLevel.Http);

            if (!this.VerifyRequest(request, aes))
                return;


            if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("SetLoginHandler: Application code is different", DebugLevel.Http);

                return;
            }

            Guid? connectionId = null;

            if (request.Uuid != null)
            {
                string uuid = this.Decrypt(request.Uuid, aes);
                connectionId = new Guid(StringUtils.HexStringToByteArray(uuid));
            }

            if (connectionId.HasValue)
            {
                Guid? g = connectionId;
                Guid empty = Guid.Empty;
                // Since connectionId is known to have a value here, this condition reduces to
                // connectionId differing from Guid.Empty.
                if (g.HasValue ? g.HasValue ? g.GetValueOrDefault() != empty : false : true)
                {
                    Connection connection = FindConnection(connectionId.Value);
                    Kernel.DataEntryConnectionTypeService.TouchLoginCredentials(connection);
                }
            }

        }
        /// <summary>
        /// Saves credentials posted by the extension. With an encrypted Uuid it updates that
        /// existing entry after user confirmation. Without one it fills the template created here
        /// as a new Web credential entry and saves it to the private vault or the recently used
        /// destination.
        /// </summary>
        private void SetLoginHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
        {
            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("SetLoginHandler", DebugLevel.Http);

            if (!this.VerifyRequest(request, aes))
                return;

            // The template is created before the permission checks because ConnectionControlStates
            // evaluates add rights and private vault policy on it.
            Connection created = Kernel.TemplateService.CreateDefaultTypeTemplate(DataEntryConnectionType.Web);
            created.IsPrivate = request.PrivateVault;

            if (request.DestinationGroup != null)
                created.Group = Decrypt(request.DestinationGroup, aes);

            ConnectionControlStates connectionControlStates = new ConnectionControlStates(new VirtualConnectionSource(new[] { created }));


            if (!IsReady || 
                !OfflineManager.IsOnlineOrWritableOffline ||
                !connectionControlStates.CanAdd ||
                !connectionControlStates.IsAllowedByPrivateVaultCredentialPolicy)
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("SetLoginHandler: Cancelled", DebugLevel.Http);

                return;
            }

            // The extension may request the private vault, but the option that disables the vault
            // for the linker cancels the save.
            if (request.PrivateVault && Kernel.OptionService.Options.DisableHttpLinkerPrivateVault)
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("SetLoginHandler: Cannot save in the private vault", DebugLevel.Http);

                return;
            }

            if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("SetLoginHandler: Application code is different", DebugLevel.Http);

                return;
            }

            string submiturl = null;
            string uuid = null;
            Guid? connectionId = null;
            string href = null;
            string destinationGroup = null;

            // urlString keeps the full page URL stored on new entries. url keeps only scheme, host
            // and port, for the default name and the confirmation text.
            string urlString = Decrypt(request.Url, aes);

            string url = this.GetURLWithoutPath(Decrypt(request.Url, aes));
            if (request.SubmitUrl != null)
            {
                submiturl = this.GetURLWithoutPath(Decrypt(request.SubmitUrl, aes));
            }

            if (request.Realm != null)
            {
                href = Decrypt(request.Realm, aes);
            }
            string name = Decrypt(request.Name, aes);

            // Optional fields such as ImageBytes decrypt to an empty string when absent.
            string imageBytes = Decrypt(request.ImageBytes, aes);

            string login = Decrypt(request.Login, aes);

            string password = Decrypt(request.Password, aes);

            if (request.DestinationGroup != null)
            {
                destinationGroup = Decrypt(request.DestinationGroup, aes);
            }

            if (request.Uuid != null)
            {
                uuid = Decrypt(request.Uuid, aes);
                connectionId = new Guid(StringUtils.HexStringToByteArray(uuid));
            }

            // Existing entry: it is changed only when the posted login or password differs from
            // its current values.
            if (uuid != null)
            {
                //We can not update "credential reference" entries
                created = this.FindConnection(connectionId.Value);
                WebCredential credential = GetCredentials(created);
                var username = credential.Username;
                var pwd = credential.Password;
                if (username != login || pwd != password)
                {

                    // Entries whose credentials come from another entry through
                    // CredentialConnectionID are not changed; the user gets a message instead.
                    if (string.IsNullOrEmpty(created.DataEntry.CredentialConnectionID))
                    {
                        if (Kernel.UIService.ShowConfirmationMessage(string.Format(Properties.MsgResources.DoYouWantToUpdateTheInformationInXY, url, username), false, MessageBoxIcon.Question))
                        {
                            // Only WebBrowser and Credential entries have fields written. For
                            // other types the entry is still touched and saved without field
                            // changes.
                            switch (created.ConnectionType)
                            {
                                case ConnectionType.WebBrowser:
                                    created.Web.UserName = login;
                                    created.Web.Password = password;
                                    break;
                                case ConnectionType.Credential:
                                    if (created.DataEntry.ConnectionTypeInfos.Any(c => c.DataEntryConnectionType == DataEntryConnectionType.Web))
                                    {
                                        created.DataEntry.WebUserName = login;
                                        created.DataEntry.WebPassword = password;
                                    }
                                    else
                                    {
                                        created.DataEntry.UserName = login;
                                        created.DataEntry.Password = password;
                                    }
                                    break;
                            }

                            Kernel.DataEntryConnectionTypeService.TouchLoginCredentials(created);

                            Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, created, null, ConnectionDataSourceDestination.Default);
                            RefreshView();
                        }
                    }
                    else
                    {
                        Kernel.UIService.ShowMessage(Properties.MsgResources.YouCantUpdateThisTypeOfCredentials);
                    }
                }

            }
            else
            {
                List<DataEntryConnectionTypeInfo> dataEntryConnectionTypeInfos = new List<DataEntryConnectionTypeInfo>();
                DataEntryConnectionTypeInfo webConnectioninfo = new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, string.Empty);
                dataEntryConnectionTypeInfos.Add(webConnectioninfo);
                created.DataEntry.ConnectionTypeInfos = dataEntryConnectionTypeInfos.ToArray();

                if (string.IsNullOrEmpty(name))
                {
                    created.Name = $"{url} - {login}";
                }
                else
                {
                    created.Name = name;
                }

                if (!string.IsNullOrEmpty(imageBytes))
                {
                    var image = Kernel.BitmapWrapperFactory.Create(Convert.FromBase64String(imageBytes));
                    created.Image = Kernel.ImageService.GetImageBytes(image);
                }

                created.DataEntry.Url = urlString;
                // Reference and dynamic credential fields are cleared so the new entry holds its
                // own login and password.
                created.DataEntry.CredentialConnectionID = string.Empty;
                created.DataEntry.CredentialConnectionGroup = string.Empty;
                created.DataEntry.PersonalConnectionID = string.Empty;
                created.DataEntry.CredentialDynamicValue = string.Empty;
                created.DataEntry.CredentialDynamicDescription = string.Empty;
                created.DataEntry.PrivateVaultSearchString = string.Empty;
                created.DataEntry.WebUserName = login;
                created.DataEntry.WebPassword = password;
                created.Group = destinationGroup;
                created.DisplayMode = ConnectionDisplayMode.None;

                // The realm check runs whenever href is present. A differing realm replaces the
                // one stored for this association, which changes realm filtering in later
                // FindMatchingEntries calls.
                if (submiturl != null && url != submiturl ||
                    href != null)
                {
                    if (href != null)
                    {
                        //try to find realm
                        var httpBrowserLinkerInfo = HttpBrowserLinkerInfoManager.GetHttpBrowserLinkerInfo(new Guid(request.Id));
                        if (httpBrowserLinkerInfo != null)
                        {
                            if (httpBrowserLinkerInfo.Realm != href)
                            {
                                httpBrowserLinkerInfo.Realm = href;
                            }
                        }
                    }
                }
                // New entries go to the private vault when requested, otherwise to the recently
                // used destination; updates above use the default destination.
                var destination = request.PrivateVault ? ConnectionDataSourceDestination.PrivateVault : ConnectionDataSourceDestination.RecentlyUsed;
                Kernel.ConnectionService.SaveConnection(Kernel.ConnectionService.DataSource, created, null, destination);
                RefreshView();
            }

            // Success is set on both the update path and the create path, including when the user
            // declines the update.
            response.Success = true;
            response.Id = request.Id;
            this.SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Registers the handlers and starts listening on localhost at the configured port with a
        /// listener thread. Returns false when already started or when disabled in options;
        /// otherwise it returns whether the platform supports HttpListener. Exceptions during
        /// startup are logged except on a development computer.
        /// </summary>
        private bool StartHttp()
        {
            if (this.httpThread != null)
                return false;

            if (Kernel.OptionService.Options.DisableHttpLinker)
            {
                LogManager.LogDebug(Properties.MsgResources.TheNETHttpListenerIsDisabledInYourRDMOptions, DebugLevel.All);
                return false;
            }

            bool isSupported = HttpListener.IsSupported;

            if (isSupported)
            {
                try
                {
                    // These keys are the request type strings the extension sends. Add throws on a
                    // duplicate key, and the catch below logs that exception.
                    this.handlers.Add("test-associate", TestAssociateHandler);
                    this.handlers.Add("associate", AssociateHandler);
                    this.handlers.Add("get-logins", GetLoginsHandler);
                    this.handlers.Add("get-weblogins", GetWebLoginsHandler);
                    this.handlers.Add("get-logins-count", GetLoginsCountHandler);
                    this.handlers.Add("get-all-logins", GetAllLoginsHandler);
                    this.handlers.Add("set-login", SetLoginHandler);
                    this.handlers.Add("set-credentials-log", SetCredentialLogHandler);
                    this.handlers.Add("get-credentials", GetCredentialsHandler);

                    this.listener = new HttpListener();
                    this.listener.Prefixes.Add(HttpPrefix + Kernel.ApplicationService.Descriptor.HttpBrowserLinkerPort + "/");
                    this.listener.Start();

                    LogManager.LogDebug($"HttpListener listing at {this.listener.Prefixes.FirstOrDefault()}", DebugLevel.Http);

                    this.httpThread = new Thread(this.Run);
                    // Run loops on this thread until stopped; each request itself completes in the
                    // BeginGetContext callback.
                    this.httpThread.Start();

                    LogManager.LogDebug("HttpListener thread started.", DebugLevel.Http);
                }
                catch (Exception ex)
                {
                    if (!Kernel.SystemService.IsDevelopmentComputer)
                    {
                        LogManager.LogDebug(ex, false, true);
                    }
                }
            }
            else
            {
                LogManager.LogDebug(Properties.MsgResources.TheNETHttpListenerIsNotSupportedOnYourOS, DebugLevel.All);
            }
            return isSupported;
        }

        /// <summary>
        /// Clears the handlers first, so a late request finds no handler, then sets stopped. It
        /// then aborts the listener, which ends any pending accept, and finally aborts the thread
        /// and drops the reference.
        /// </summary>
        private void StopHttp()
        {
            try
            {
                this.handlers.Clear();
                this.stopped = true;

                if (this.listener != null)
                    this.listener.Abort();

                if (this.httpThread != null)
                {
                    this.httpThread.Abort();
                    this.httpThread = null;
                }


            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                    return;

                LogManager.LogDebug(ex, false, true);
            }
        }
        /// <summary>
        /// Lets the extension check that a stored association is still valid. With a verified
        /// request and a matching application key, it echoes the Id and returns the application
        /// name, version and capabilities.
        /// </summary>
        private void TestAssociateHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, Aes aes)
        {
            if (!this.VerifyRequest(request, aes))
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("TestAssociateHandler: Failed", DebugLevel.Http);

                return;
            }

            if (Decrypt(request.ApplicationKey, aes) != Kernel.OptionService.OptionExtension.HttpBrowserLinkerApplicationKey)
            {
                if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                    LogManager.LogDebug("TestAssociateHandler: Application code is different", DebugLevel.Http);

                return;
            }

            if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Http))
                LogManager.LogDebug("TestAssociateHandler: Succeed", DebugLevel.Http);

            response.Success = true;
            response.Id = request.Id;
            response.AppName = Kernel.ApplicationService.ApplicationName;
            response.Version = Kernel.SystemService.AssemblyVersion;
            response.Capabilities = this.GetBrowserLinkerCapabilities();

            SetResponseVerifier(response, aes);
        }
        #endregion
        #region Helpers Method

        /// <summary>
        /// Internal carrier from GetCredentials or GetPreCredentials to the handlers, which copy
        /// its fields into response entries.
        /// </summary>
        private class WebCredential
        {
            public string CustomJavaScript { get; set; }

            public string Domain { get; set; }

            public string DomainElementName { get; set; }

            public string Icon { get; set; }

            public string Otp { get; set; }

            public string OtpHtmlElementName { get; set; }

            public string Password { get; set; }

            public string PasswordElementName { get; set; }

            public string SubmitElementName { get; set; }

            public string Username { get; set; }

            public string UsernameElementName { get; set; }

            public WebCredentialCustomAutoFillHtmlItem[] WebCustomAutoFillHtmlItem { get; set; }
        }

        #endregion
    }
}
