/*
 * Sends keystrokes: a raw key string, Enter alone, or a sequence with delays for a connection,
 * optionally including its password.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ISendKeyService : IService
    {
        void Send(string keys);
        void Send(string sequence, int delay, int commandDelay, Connection connection, bool includePassword);
        void SendEnter();
    }
}
