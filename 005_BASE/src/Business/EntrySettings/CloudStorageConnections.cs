namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Box settings of an entry: <see cref="Connection.BoxNet"/>.</summary>
    public class BoxNetConnection : BaseEntrySettings
    {
        public bool Anonymous { get; set; }

        /// <summary>Use the Box account of the user settings instead of the one below.</summary>
        public bool UseMyAccountSettings { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>Google Cloud settings of an entry: <see cref="Connection.GoogleCloud"/>.</summary>
    public class GoogleCloudConnection : BaseEntrySettings
    {
        public bool Anonymous { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }

    /// <summary>Google Drive settings of an entry (<see cref="Connection.GoogleDrive"/>) or of a Google Drive data source.</summary>
    public class GoogleDriveConnection : BaseEntrySettings
    {
        public bool Anonymous { get; set; }

        public string UserName { get; set; }

        /// <summary>OAuth refresh token of the account.</summary>
        public string RefreshToken { get; set; }
    }

    /// <summary>OneDrive (SkyDrive) settings of an entry: <see cref="Connection.SkyDrive"/>.</summary>
    public class SkyDriveConnection : BaseEntrySettings
    {
        /// <summary>Microsoft account.</summary>
        public string LiveID { get; set; }

        public string Password { get; set; }
    }

    /// <summary>Amazon S3 (or S3-compatible) storage settings.</summary>
    public class S3Connection : BaseEntrySettings
    {
        public S3ProviderType S3Provider { get; set; } = S3ProviderType.amazonWebService;

        public AmazonRegionEndpoint AmazonRegionEndpoint { get; set; } = AmazonRegionEndpoint.UsEast1;

        /// <summary>Endpoint of an S3-compatible service (provider "other").</summary>
        public string ServiceURL { get; set; }

        public string AccessKeyId { get; set; }

        public string SecretAccessKeyID { get; set; }
    }
}
