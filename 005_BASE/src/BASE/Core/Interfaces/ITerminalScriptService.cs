using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Gives terminal scripts the embedded terminal of an open session.</summary>
    public interface ITerminalScriptService : IService
    {
        SshTerminal GetOpenedEmbeddedTerminal(Connection connection);
    }
}
