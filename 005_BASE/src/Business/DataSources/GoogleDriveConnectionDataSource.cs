/*
 * Reads and writes the data source's content as one file at the top of the user's Google Drive.
 * Each operation connects with the stored refresh token, lists the files and takes the first one
 * whose name equals Filename. The file then passes through a fresh temporary folder that is
 * deleted afterwards. Reading returns an empty string when no file matches. Writing overwrites the
 * matching Drive file or uploads a new one.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using ServicePack;
using GoogleDriveClient = RemoteDesktopManager.GoogleDrive.GoogleDriveClient;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// A data source kept as an XML file at the top of the user's Google Drive, reached with the refresh token the
    /// account validation gave (GoogleDriveConnection.RefreshToken).
    /// </summary>
    [Serializable]
    public class GoogleDriveConnectionDataSource : BaseRemoteXmlConnectionDataSource
    {
        public GoogleDriveConnectionDataSource()
        {
            // The constructor sets the file name used when none is configured.
            this.Filename = "Connections.xml";
        }

        public override DataSourceType DataSourceType => DataSourceType.GoogleDrive;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Default;

        [DefaultValue("")]
        public string Filename { get; set; }

        public GoogleDriveConnection GoogleDriveConnection { get; set; } = new GoogleDriveConnection();

        public override string SvgName => SvgNames.GoogleDrive;

        public override string TypeName => "Google Drive";

        [DefaultValue("")]
        public string Username { get; set; } = string.Empty;

        /// <summary>
        /// For example, user "user1" with the default file name gives "user1: Connections.xml".
        /// </summary>
        public override string Description => string.IsNullOrEmpty(this.Username) ? this.Filename : this.Username + ": " + this.Filename;

        /// <summary>
        /// Copies onto the given data source, not from it. After the base copy, a Google Drive
        /// target also gets this file name, user name and refresh token; any other type gets only
        /// what base.Assign copies.
        /// </summary>
        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is GoogleDriveConnectionDataSource googleDrive)
            {
                googleDrive.Filename = this.Filename;
                googleDrive.Username = this.Username;
                googleDrive.GoogleDriveConnection.RefreshToken = this.GoogleDriveConnection.RefreshToken;
            }
        }

        public override string GetDataSourceFileName()
        {
            return this.Filename;
        }

        protected override string ReadContent()
        {
            using (GoogleDriveClient client = this.Connect())
            {
                // The match is ordinal, so "connections.xml" would not match "Connections.xml".
                // With duplicate names, the first file listed wins.
                var file = client.List(null).FirstOrDefault(f => string.Equals(f.Name, this.Filename, StringComparison.Ordinal));
                if (file == null)
                {
                    return string.Empty;
                }

                string folder = NewTemporaryFolder();
                try
                {
                    // The download is expected to land at folder/file.Name; if nothing is there,
                    // an IOException is raised.
                    client.DownloadSynchronous(file, false, folder);
                    string path = Path.Combine(folder, file.Name);
                    if (!File.Exists(path))
                    {
                        throw new IOException("The file " + this.Filename + " could not be downloaded from Google Drive.");
                    }

                    return File.ReadAllText(path);
                }
                finally
                {
                    // Removes the temporary folder and its contents, whether or not the read
                    // succeeded.
                    Directory.Delete(folder, true);
                }
            }
        }

        protected override void WriteContent(string content)
        {
            using (GoogleDriveClient client = this.Connect())
            {
                string folder = NewTemporaryFolder();
                try
                {
                    // The content goes to a local file first, because the client's update and
                    // upload calls take a path.
                    string path = Path.Combine(folder, this.Filename);
                    File.WriteAllText(path, content);
                    // An existing file is updated in place; otherwise a new file is uploaded with
                    // an empty Drive metadata object.
                    var existing = client.List(null).FirstOrDefault(f => string.Equals(f.Name, this.Filename, StringComparison.Ordinal));
                    if (existing != null)
                    {
                        client.Update(path, existing);
                    }
                    else
                    {
                        client.UploadSynchronous(path, new Google.Apis.Drive.v3.Data.File());
                    }
                }
                finally
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        private static string NewTemporaryFolder()
        {
            // The Guid in "N" format (32 hex digits, no hyphens) keeps concurrent reads and writes
            // from sharing a folder.
            string folder = Path.Combine(Path.GetTempPath(), "rdm-gdrive-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private GoogleDriveClient Connect()
        {
            // Fails before any network call when the account was never validated.
            if (string.IsNullOrEmpty(this.GoogleDriveConnection.RefreshToken))
            {
                throw new InvalidOperationException("The Google Drive account of the data source is not validated.");
            }

            var client = new GoogleDriveClient(this.GoogleDriveConnection.RefreshToken, KeyManager.GoogleDriveClientId, KeyManager.GoogleDriveSecretKey);
            if (!client.IsConnected)
            {
                // The client is disposed before throwing so that a failed connection is not left
                // open. On success, the caller owns the client, and both callers dispose it with
                // using.
                client.Dispose();
                throw new InvalidOperationException("Unable to connect to Google Drive: " + client.Logs);
            }

            return client;
        }
    }
}
