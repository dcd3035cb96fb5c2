/*
 * Stores a data source's XML as a single file in Dropbox, in one of two modes. ReadContent,
 * WriteContent, Description and GetDataSourceFileName all branch on Mode. Local mode uses a path
 * built from LocalPath, Directory and FileName; account mode uses a remote path and a new
 * DropboxClient built on UserToken for each call. A missing file reads as an empty string in both
 * modes. The static GetAccessToken and ValidateAccessToken methods obtain and check the token that
 * account mode needs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text;
using Client.Views.Login;
using Daldevel.RemoteDesktopManager.Managers;
using Dropbox.Api;
using Dropbox.Api.Files;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    // Where a Dropbox data source reads its file: through the Dropbox account, or in the folder the Dropbox desktop
    // program keeps in sync.
    public enum DropboxMode
    {
        None = 0,
        Account = 1,
        Local = 2,
    }

    /// <summary>
    /// A data source kept as an XML file in Dropbox: read and written through the Dropbox API with the account's
    /// access token, or as a file of the local Dropbox folder.
    /// </summary>
    [Serializable]
    public class DropBoxConnectionDataSource : BaseRemoteXmlConnectionDataSource
    {
        public DropBoxConnectionDataSource()
        {
            // The DefaultValue attributes only inform serializers and designers; these assignments
            // set the actual starting values.
            this.FileName = "Connections.xml";
            this.Mode = DropboxMode.Account;
        }

        public override DataSourceType DataSourceType => DataSourceType.Dropbox;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Default;

        [DefaultValue("")]
        public string Directory { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Email { get; set; } = string.Empty;

        [DefaultValue("")]
        public string FileName { get; set; }

        [DefaultValue("")]
        public string LocalPath { get; set; } = string.Empty;

        public DropboxMode Mode { get; set; }

        public override string SvgName => "Dropbox";

        public override string TypeName => "Dropbox";

        [DefaultValue("")]
        public string UserToken { get; set; } = string.Empty;

        /// <summary>
        /// Shows the full local path in local mode, otherwise "email: remote path".
        /// </summary>
        public override string Description => this.Mode == DropboxMode.Local ? this.LocalFileName : this.Email + ": " + this.RemotePath;

        /// <summary>
        /// Directory is trimmed of slashes because Path.Combine discards earlier parts when a later
        /// one is rooted: LocalPath "D", Directory "/Work/" and FileName "Connections.xml" give
        /// "D/Work/Connections.xml" rather than "/Work/Connections.xml". Null parts become empty.
        /// </summary>
        private string LocalFileName => Path.Combine(VariableManager.ExpandEnvironmentVariables(this.LocalPath ?? string.Empty), (this.Directory ?? string.Empty).Trim('/', '\\'), this.FileName ?? string.Empty);

        /// <summary>
        /// With Directory "Work", FixupPath receives "Work/Connections.xml"; with an empty
        /// Directory it receives "/Connections.xml".
        /// </summary>
        private string RemotePath => DropBoxManager.FixupPath((this.Directory ?? string.Empty) + "/" + this.FileName);

        /// <summary>Signs in to Dropbox in a browser window; the access token, empty when the user gave up.</summary>
        public static string GetAccessToken()
        {
            var window = new DropboxValidationView(DropBoxManager.ApiKey);
            try
            {
                // Only an Accept response returns the token; any other way of closing the window
                // yields an empty string.
                return window.Run() == (int)ResponseType.Accept ? window.Token ?? string.Empty : string.Empty;
            }
            finally
            {
                // Runs even when Run throws, so the window is always torn down.
                window.Destroy();
            }
        }

        /// <summary>True when Dropbox accepts the access token.</summary>
        public static bool ValidateAccessToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                // Empty tokens are rejected without any network call.
                return false;
            }

            try
            {
                using (var client = new DropboxClient(token))
                {
                    // Only HttpRequestException is turned into false; any other exception from the
                    // Dropbox client reaches the caller.
                    return client.Users.GetCurrentAccountAsync().GetAwaiter().GetResult() != null;
                }
            }
            catch (HttpRequestException ex)
            {
                LogManager.LogSilentError(ex);
                return false;
            }
        }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            // Copies this instance's settings into the argument, base fields first, then the
            // Dropbox fields when the target is the same type.
            base.Assign(dataSource);
            if (dataSource is DropBoxConnectionDataSource dropbox)
            {
                dropbox.Directory = this.Directory;
                dropbox.Email = this.Email;
                dropbox.FileName = this.FileName;
                dropbox.LocalPath = this.LocalPath;
                dropbox.Mode = this.Mode;
                dropbox.UserToken = this.UserToken;
            }
        }

        public override string GetDataSourceFileName()
        {
            return this.Mode == DropboxMode.Local ? this.LocalFileName : this.RemotePath;
        }

        protected override string ReadContent()
        {
            if (this.Mode == DropboxMode.Local)
            {
                // A missing local file reads as empty, like a remote not_found, so the caller gets
                // empty content rather than an error.
                return File.Exists(this.LocalFileName) ? File.ReadAllText(this.LocalFileName) : string.Empty;
            }

            using (var client = new DropboxClient(this.UserToken))
            {
                try
                {
                    using (DownloadResponse response = client.Files.DownloadAsync(this.RemotePath).GetAwaiter().GetResult())
                    {
                        // Downloads the whole file synchronously and returns it as one string.
                        return response.GetContentAsStringAsync().GetAwaiter().GetResult();
                    }
                }
                catch (HttpRequestException ex) when (ex.Message.Contains("not_found"))
                {
                    // Only errors whose message contains not_found mean "no file yet"; all other
                    // failures propagate.
                    return string.Empty;
                }
            }
        }

        protected override void WriteContent(string content)
        {
            if (this.Mode == DropboxMode.Local)
            {
                // Creates the folder chain first (a no-op when it exists); WriteAllText then
                // replaces any existing file.
                System.IO.Directory.CreateDirectory(Path.GetDirectoryName(this.LocalFileName));
                File.WriteAllText(this.LocalFileName, content);
                return;
            }

            using (var client = new DropboxClient(this.UserToken))
            using (var body = new MemoryStream(Encoding.UTF8.GetBytes(content)))
            {
                // Overwrite mode replaces the remote file; the content is uploaded as UTF-8 bytes.
                client.Files.UploadAsync(this.RemotePath, WriteMode.Overwrite.Instance, body).GetAwaiter().GetResult();
            }
        }
    }
}
