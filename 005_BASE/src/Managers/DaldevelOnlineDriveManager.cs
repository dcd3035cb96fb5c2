/*
 * Lists, reads and writes whole data source files on a remote drive over HTTP, with a new
 * HttpClient for each call. CreateClient picks how to sign in. An application password gives Basic
 * authentication, with no check against the server. Otherwise a cloud client kept in cloudClient
 * signs in and supplies a bearer token. EnsureSuccess turns 401 and 403 into
 * UnauthorizedAccessException and other failures into HttpRequestException, and only
 * GetDriveDataSources catches the first.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The vendor's online drive of one account: the data source files it holds, downloaded and uploaded whole. The
    /// account signs in through the cloud sign-in (bearer token), or with an application password (basic).
    /// </summary>
    public class DaldevelOnlineDriveManager
    {
        private const string DrivePath = "api/drive/datasources";

        /// <summary>
        /// Kept between calls so one sign-in serves later requests. CreateClient replaces it when
        /// it is not logged in or when AlwaysAskForPassword is set.
        /// </summary>
        private RDMOWebApiClient cloudClient;

        public DaldevelOnlineDriveManager(string userName, string server, bool alwaysAskForPassword, string applicationPassword)
        {
            this.UserName = userName ?? string.Empty;
            this.Server = server ?? string.Empty;
            this.AlwaysAskForPassword = alwaysAskForPassword;
            this.ApplicationPassword = applicationPassword ?? string.Empty;
        }

        public bool AlwaysAskForPassword { get; }

        public string ApplicationPassword { get; }

        /// <summary>
        /// Set by every CreateClient call and cleared by GetDriveDataSources when the drive refuses
        /// the account. With an application password it turns true before any request is answered.
        /// </summary>
        public bool IsLogged { get; private set; }

        public string Server { get; }

        public string UserName { get; }

        /// <summary>The content of the file; empty when the drive has no such file.</summary>
        public string Download(string fileName)
        {
            using (HttpClient http = this.CreateClient())
            using (HttpResponseMessage response = http.GetAsync(DrivePath + "/" + Uri.EscapeDataString(fileName ?? string.Empty)).GetAwaiter().GetResult())
            {
                // Checked before EnsureSuccess, which would throw on a 404.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    return string.Empty;
                }

                EnsureSuccess(response);
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>The data source files of the drive; null when the account could not sign in.</summary>
        public RDMODriveDataSourceInfo[] GetDriveDataSources()
        {
            try
            {
                using (HttpClient http = this.CreateClient())
                using (HttpResponseMessage response = http.GetAsync(DrivePath).GetAwaiter().GetResult())
                {
                    EnsureSuccess(response);
                    // A body that deserializes to null becomes an empty array, so a null result
                    // from this method only ever means a refused sign-in.
                    return JsonConvert.DeserializeObject<RDMODriveDataSourceInfo[]>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult()) ?? new RDMODriveDataSourceInfo[0];
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                LogManager.LogSilentError(ex);
                this.IsLogged = false;
                return null;
            }
        }

        public void Upload(string fileName, string content)
        {
            using (HttpClient http = this.CreateClient())
            using (var body = new StringContent(content ?? string.Empty, Encoding.UTF8, "application/xml"))
            using (HttpResponseMessage response = http.PutAsync(DrivePath + "/" + Uri.EscapeDataString(fileName ?? string.Empty), body).GetAwaiter().GetResult())
            {
                EnsureSuccess(response);
            }
        }

        private static void EnsureSuccess(HttpResponseMessage response)
        {
            // Tested first because these codes would otherwise fall into the generic
            // HttpRequestException below.
            if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new UnauthorizedAccessException("The online drive refused the account.");
            }

            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(string.Format("Online drive: {0} {1}", (int)response.StatusCode, response.ReasonPhrase));
            }
        }

        private HttpClient CreateClient()
        {
            // The trailing slash makes the relative DrivePath resolve under the server's own path.
            // A server ending in "/rdm" gives ".../rdm/api/drive/datasources"; without the slash,
            // the "rdm" segment would be replaced.
            var http = new HttpClient { BaseAddress = new Uri(this.Server.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(60) };
            if (!string.IsNullOrEmpty(this.ApplicationPassword))
            {
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.UserName + ":" + this.ApplicationPassword));
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
                this.IsLogged = true;
                return http;
            }

            // Signs in again when there is no client yet, when the last sign-in failed, or on
            // every call when AlwaysAskForPassword is set.
            if (this.cloudClient == null || !this.cloudClient.IsLogged || this.AlwaysAskForPassword)
            {
                this.cloudClient = new RDMOWebApiClient(new OnlineAccount(this.Server, this.UserName));
                RDMOLoginEntity login = this.cloudClient.Login(this.UserName, null, this.AlwaysAskForPassword, "RDM");
                this.cloudClient.PersistHeader(login);
            }

            this.IsLogged = this.cloudClient.IsLogged;
            if (!this.IsLogged)
            {
                // Disposed here because the caller never receives it.
                http.Dispose();
                throw new UnauthorizedAccessException("The account is not signed in to the online drive.");
            }

            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.cloudClient.BearerToken);
            return http;
        }

        private sealed class OnlineAccount : ICloudDataSource
        {
            public OnlineAccount(string server, string userName)
            {
                this.Server = server;
                this.UserName = userName;
            }

            public Guid ID => Guid.Empty;

            public string Name => this.UserName;

            public string Server { get; }

            public string UserName { get; set; }
        }
    }
}
