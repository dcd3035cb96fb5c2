/*
 * Looks up embedded views and the embedded connection count through the registered
 * IEmbeddedViewService, resolved on each access.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Client.Interfaces;
    using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IEmbeddedViewService (see ServiceContainer).
    public static class EmbeddedViewService
    {
        public static IEmbeddedViewService Instance => ServiceContainer.Resolve<IEmbeddedViewService>();

        /// <summary>
        /// Read from the service on each access, so the count is never held here.
        /// </summary>
        public static int ConnectionCount
        {
            get => Instance.ConnectionCount;
        }

        public static bool CanUnhideConnection(Connection connection) => Instance.CanUnhideConnection(connection);

        /// <summary>
        /// A view can be looked up from either a connection or an EmbeddedConnectionResult; both
        /// overloads forward unchanged.
        /// </summary>
        public static IEmbeddedView GetEmbeddedView(Connection connection) => Instance.GetEmbeddedView(connection);

        public static IEmbeddedView GetEmbeddedView(EmbeddedConnectionResult connectionResult) => Instance.GetEmbeddedView(connectionResult);
    }
}
