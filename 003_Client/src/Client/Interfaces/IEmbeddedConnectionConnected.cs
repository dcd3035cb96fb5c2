using Daldevel.RemoteDesktopManager.Business;

namespace Client.Interfaces
{
    // A tab of the main window that holds an entry's session, and whether that session is up.
    public interface IEmbeddedConnectionConnected
    {
        Connection Connection { get; }

        bool IsConnected { get; }
    }
}
