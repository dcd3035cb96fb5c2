using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Daldevel.RemoteDesktopManager.Managers;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Reads passwords of a Passwordstate server through its REST API, as a Passwordstate credential entry is set up:
    /// the web address and port, and an API key (api/) or the Windows account (winapi/). The list and password chosen in
    /// the entry are read live from it, so a prompt that sets them is seen at once.
    /// </summary>
    public class PasswordstateReader : IDisposable
    {
        private readonly CredentialsConnection credential;
        private readonly HttpClient http;

        public PasswordstateReader(CredentialsConnection credential)
        {
            this.credential = credential ?? throw new ArgumentNullException(nameof(credential));

            var handler = new HttpClientHandler();
            if (credential.PasswordstateAPIMode == PasswordStateApiMode.WindowsIntegrated)
            {
                handler.Credentials = string.IsNullOrEmpty(credential.PasswordstateUsername)
                    ? CredentialCache.DefaultCredentials
                    : new NetworkCredential(credential.PasswordstateUsername, credential.PasswordstatePassword, credential.PasswordstateDomain);
            }

            this.http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            if (credential.PasswordstateAPIMode != PasswordStateApiMode.WindowsIntegrated)
            {
                this.http.DefaultRequestHeaders.Add("APIKey", credential.PasswordstateAPIKey ?? string.Empty);
            }
        }

        /// <summary>The error of the last failed call, null after a successful one.</summary>
        public Exception LastError { get; private set; }

        public bool PromptForPassword => this.credential.PasswordstatePasswordID <= 0;

        public bool PromptForPasswordList => this.credential.PasswordstatePasswordListID <= 0;

        private string BaseUrl
        {
            get
            {
                var builder = new UriBuilder(this.credential.PasswordstateWebUrl.Contains("://") ? this.credential.PasswordstateWebUrl : "https://" + this.credential.PasswordstateWebUrl);
                if (this.credential.PasswordstatePort > 0)
                {
                    builder.Port = this.credential.PasswordstatePort;
                }

                builder.Path = builder.Path.TrimEnd('/') + (this.credential.PasswordstateAPIMode == PasswordStateApiMode.WindowsIntegrated ? "/winapi/" : "/api/");
                return builder.Uri.ToString();
            }
        }

        public void Dispose()
        {
            this.http.Dispose();
        }

        /// <summary>The password chosen in the entry; null when it cannot be read.</summary>
        public RDMPassword GetPassword()
        {
            return this.GetPassword(this.credential.PasswordstatePasswordID);
        }

        public RDMPassword GetPassword(int passwordID)
        {
            return passwordID <= 0 ? null : this.Get<RDMPassword[]>("passwords/" + passwordID)?.FirstOrDefault();
        }

        /// <summary>The password list with that id; null when it cannot be read.</summary>
        public RDMPasswordList GetPasswordList(int passwordListID)
        {
            return passwordListID <= 0 ? null : this.Get<RDMPasswordList[]>("passwordlists/" + passwordListID)?.FirstOrDefault();
        }

        public RDMPasswordList[] GetPasswordLists()
        {
            return this.Get<RDMPasswordList[]>("passwordlists") ?? new RDMPasswordList[0];
        }

        /// <summary>The passwords of the list chosen in the entry.</summary>
        public RDMPassword[] GetPasswords()
        {
            int listID = this.credential.PasswordstatePasswordListID;
            return listID <= 0 ? new RDMPassword[0] : this.Get<RDMPassword[]>("passwords/" + listID + "?QueryAll") ?? new RDMPassword[0];
        }

        /// <summary>Whether the key opens one password list only: a list key may not list the password lists of the system.</summary>
        public PasswordstateAPIKeyType GetRDMAPIKeyType()
        {
            using (HttpResponseMessage response = this.http.GetAsync(this.BaseUrl + "passwordlists").GetAwaiter().GetResult())
            {
                return new PasswordstateAPIKeyType(!response.IsSuccessStatusCode);
            }
        }

        /// <summary>True when the server answers with the entry's settings (the list, or the system).</summary>
        public bool Validate()
        {
            if (this.credential.PasswordstatePasswordListID > 0)
            {
                return this.GetPasswordList(this.credential.PasswordstatePasswordListID) != null;
            }

            return this.Get<RDMPasswordList[]>("passwordlists") != null;
        }

        private T Get<T>(string path)
            where T : class
        {
            try
            {
                using (HttpResponseMessage response = this.http.GetAsync(this.BaseUrl + path).GetAwaiter().GetResult())
                {
                    string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException(string.Format("Passwordstate {0}: {1} {2}", path, (int)response.StatusCode, body));
                    }

                    this.LastError = null;
                    return JsonConvert.DeserializeObject<T>(body);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is JsonException || ex is System.Threading.Tasks.TaskCanceledException || ex is UriFormatException)
            {
                this.LastError = ex;
                LogManager.LogSilentError(ex);
                return null;
            }
        }
    }
}
