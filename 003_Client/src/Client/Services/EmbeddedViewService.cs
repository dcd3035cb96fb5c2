/*
 * Answers the core's questions about sessions embedded in tabs by forwarding each call to the
 * static EmbeddedViewManager; the service keeps no state of its own.
 */
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client
{
    // The sessions opened in tabs of the main window, for the core (see EmbeddedViewManager).
    public class EmbeddedViewService : IEmbeddedViewService
    {
        public string ServiceName => nameof(EmbeddedViewService);

        public int ConnectionCount => EmbeddedViewManager.Children.Length;

        public bool CanUnhideConnection(Connection connection) => EmbeddedViewManager.CanUnhideConnection(connection);

        public IEmbeddedView GetEmbeddedView(Connection connection) => EmbeddedViewManager.GetEmbeddedView(connection);

        /// <summary>
        /// A null result gives null without asking the manager.
        /// </summary>
        public IEmbeddedView GetEmbeddedView(EmbeddedConnectionResult connectionResult) => connectionResult == null ? null : EmbeddedViewManager.GetEmbeddedView(connectionResult);

        /// <summary>
        /// Tabs are matched by connection ID, so a different Connection object with the same ID
        /// still finds its tab.
        /// </summary>
        public bool FocusEmbeddedView(Connection connection) => EmbeddedViewManager.FocusEmbeddedView(page => page.EmbeddedView?.Connection?.ID == connection?.ID);
    }
}
