using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;

namespace Daldevel.RemoteDesktopManager.Services
{
    // The sessions opened in tabs of the main window.
    public interface IEmbeddedViewService : IService
    {
        int ConnectionCount { get; }

        bool CanUnhideConnection(Connection connection);

        IEmbeddedView GetEmbeddedView(Connection connection);

        IEmbeddedView GetEmbeddedView(EmbeddedConnectionResult connectionResult);

        // Brings the tab of the entry's session to the front; false when no tab holds it.
        bool FocusEmbeddedView(Connection connection);
    }
}
