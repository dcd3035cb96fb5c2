using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>What describes Remote Desktop Manager for Linux: names, file kinds, web pages, licence product.</summary>
    public partial class LinuxApplicationDescriptor : IApplicationDescriptor
    {
        private static readonly ConnectionType[] unsupportedTypes = { };

        public string ApplicationName => "Remote Desktop Manager";

        public string DefaultExtension => ".rdm";

        public string[] DefaultFilter => new[] { "rdm" };

        public string ExecutableName => "RemoteDesktopManager.exe";

        /// <summary>The local port of the HTTP linker used by the browser extensions.</summary>
        public int HttpBrowserLinkerPort => 19443;

        public string[] ImportFilter => new[] { "rdm", "xml", "csv", "rdd", "rts" };

        /// <summary>Sessions opened through a jump host are handled by Windows agents only.</summary>
        public bool JumpSupported => false;

        public string LicenseProductName => "RDM";

        public string LicenseProductVersion => "2023";

        public string LocalApplicationSubDirectory => FileManager.LocalApplicationSubDirectory;

        public string WebSiteDownload => "https://vendor.example/remote-desktop-manager/download";

        public string WebSiteDownloadFree => "https://vendor.example/remote-desktop-manager/download-free";

        public string WebSiteFeatures => "https://vendor.example/remote-desktop-manager/features";

        public bool IsValidConnectionType(ConnectionType connectionType)
        {
            return !unsupportedTypes.Contains(connectionType);
        }
    }
}
