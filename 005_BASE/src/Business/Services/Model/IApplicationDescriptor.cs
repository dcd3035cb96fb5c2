using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>What identifies the running application: names, files, web pages, licence product and abilities.</summary>
    public interface IApplicationDescriptor
    {
        string ApplicationName { get; }

        IImage ApplicationSmall { get; }

        /// <summary>Which program the proxy and server clients say they are.</summary>
        ApplicationSource ClientApplication { get; }

        /// <summary>Platform the proxy and server clients say they run on.</summary>
        ApplicationPlatform ClientPlatform { get; }

        /// <summary>Extension of exported entry files (".rdm").</summary>
        string DefaultExtension { get; }

        /// <summary>File dialog filter of exported entry files.</summary>
        string[] DefaultFilter { get; }

        string ExecutableName { get; }

        int HttpBrowserLinkerPort { get; }

        /// <summary>File dialog filter of the files entries can be imported from.</summary>
        string[] ImportFilter { get; }

        bool JumpSupported { get; }

        string LicenseProductName { get; }

        string LicenseProductVersion { get; }

        /// <summary>Sub-folder of the user's local application data that holds the application's files.</summary>
        string LocalApplicationSubDirectory { get; }

        string WebSiteDownload { get; }

        string WebSiteDownloadFree { get; }

        string WebSiteFeatures { get; }

        bool IsValidConnectionType(ConnectionType connectionType);
    }
}
