using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business.ProxyServer;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public partial class LinuxApplicationDescriptor
    {
        public IImage ApplicationSmall => ImageResources.ApplicationSmall;

        /// <summary>
        /// The client this program reports itself as: Remote Desktop Manager on Linux.
        /// </summary>
        public ApplicationSource ClientApplication => ApplicationSource.RemoteDesktopManager;

        public ApplicationPlatform ClientPlatform => ApplicationPlatform.Linux;
    }
}
