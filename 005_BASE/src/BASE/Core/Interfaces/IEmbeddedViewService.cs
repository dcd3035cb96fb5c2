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
    }
}
