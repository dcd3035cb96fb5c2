using System.Net;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a proxy service.
    /// </summary>
    public class ProxyService : IProxyService
    {
        #region Methods Public
        /// <summary>
        /// Applies the proxy.
        /// </summary>
        /// <param name="request">The request.</param>
        public void ApplyProxy(WebRequest request)
        {
            // The request object is passed straight through with no null check here. Whatever the
            // manager sets is on the caller's request.
            ProxyManager.ApplyProxy(request);
        }
        #endregion

        #region Properties Public

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "ProxyService";
            }
        }

        #endregion
    }
}
