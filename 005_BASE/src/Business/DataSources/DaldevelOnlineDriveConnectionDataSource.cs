using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>A data source kept in the vendor's online drive, signed in to as a user.</summary>
    public interface IDaldevelOnlineDriveConnectionDataSource
    {
        string UserName { get; set; }
    }

    /// <summary>
    /// A data source kept as an XML file in the vendor's online drive: the account signs in through the cloud
    /// sign-in (or with an application password) and the file is read and written whole through the drive's API.
    /// </summary>
    [Serializable]
    public class DaldevelOnlineDriveConnectionDataSource : BaseRemoteXmlConnectionDataSource, IDaldevelOnlineDriveConnectionDataSource, ICloudDataSource
    {
        private DaldevelOnlineDriveManager drive;

        public DaldevelOnlineDriveConnectionDataSource()
        {
            this.FileName = string.Empty;
        }

        [DefaultValue("")]
        public string ApplicationPassword { get; set; } = string.Empty;

        public RDMOConnectionMode ConnectionMode { get; set; }

        public override DataSourceType DataSourceType => DataSourceType.RDMO;

        public override DataSourceUsage DataSourceUsage => DataSourceUsage.Online;

        [DefaultValue("")]
        public string FileName { get; set; }

        [DefaultValue("")]
        public string Server { get; set; } = string.Empty;

        public override string SvgName => SvgNames.DOD;

        public override string TypeName => "Online Drive";

        /// <summary>True once the account signs in with the default cloud credentials (not a stored password).</summary>
        public bool UseDefaultDaldevelOnlineCredentials { get; set; }

        [DefaultValue("")]
        public string UserName { get; set; } = string.Empty;

        public override string Description => this.UserName + ": " + this.FileName;

        [XmlIgnore]
        private DaldevelOnlineDriveManager Drive
        {
            get
            {
                string password = this.ConnectionMode == RDMOConnectionMode.ApplicationPassword ? this.ApplicationPassword : string.Empty;
                if (this.drive == null || this.drive.Server != this.Server || this.drive.UserName != this.UserName || this.drive.ApplicationPassword != password || this.drive.AlwaysAskForPassword != this.AlwaysAskForPassword)
                {
                    this.drive = new DaldevelOnlineDriveManager(this.UserName, this.Server, this.AlwaysAskForPassword, password);
                }

                return this.drive;
            }
        }

        public override void Assign(BaseConnectionDataSource dataSource)
        {
            base.Assign(dataSource);
            if (dataSource is DaldevelOnlineDriveConnectionDataSource online)
            {
                online.ApplicationPassword = this.ApplicationPassword;
                online.ConnectionMode = this.ConnectionMode;
                online.FileName = this.FileName;
                online.Server = this.Server;
                online.UseDefaultDaldevelOnlineCredentials = this.UseDefaultDaldevelOnlineCredentials;
                online.UserName = this.UserName;
            }
        }

        public override string GetDataSourceFileName()
        {
            return this.FileName;
        }

        protected override string ReadContent()
        {
            return this.Drive.Download(this.FileName);
        }

        protected override void WriteContent(string content)
        {
            this.Drive.Upload(this.FileName, content);
        }
    }
}
