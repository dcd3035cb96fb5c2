/*
 * Exposes TerminalScriptManager's lookup of an opened embedded SSH terminal for a connection
 * through ITerminalScriptService, returning whatever terminal the manager finds.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;
    using Managers;
    using Daldevel.Protocols;

    public class TerminalScriptService : ITerminalScriptService
    {
        #region IService Members

        public string ServiceName => nameof(TerminalScriptService);
        #endregion

        public SshTerminal GetOpenedEmbeddedTerminal(Connection connection)
        {
            return TerminalScriptManager.GetOpenedEmbeddedTerminal(connection);
        }
    }
}
