/*
 * Logs users off remote desktop sessions: either one connection, or every RDP session opened from
 * a set of connections. Each logoff asks for confirmation unless the global option disables it. It
 * then resolves the connection's logoff method, where Standard defers to the global option.
 * Depending on that method, it uses either the view's agent logoff or its macro. The batch method
 * confirms once for all sessions and passes forceDisableMessage, so no per-connection prompt
 * follows.
 */
using System.Windows.Forms;
using Client.Views.Embedded;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class LogOffManager
    {
        public static void LogOff(Connection[] connections)
        {
            // Only connections with an opened RDP session yield a watcher; with none, nothing is
            // asked or done.
            ConnectionWatcher[] watchers = OpenedConnectionManager.GetOpenedConnectionsFromConnections(connections, ConnectionType.RDPConfigured);
            if (watchers.Length == 0)
                return;
            if (!OptionManager.Options.DisableLogoffConfirmationMessage)
            {
                // One session names the host user; with more, the message shows the count instead,
                // e.g. three watchers give LogOffFromXSessions formatted with 3.
                string message = string.Format(MsgResources.LogOffX, watchers[0].ConnectionResult.Connection.HostUserName);
                if (watchers.Length > 1)
                    message = string.Format(MsgResources.LogOffFromXSessions, watchers.Length);
                if (UIService.ShowYesNoQuestionMessage(message) == DialogResult.No)
                    return;
            }
            foreach (ConnectionWatcher watcher in watchers)
                LogOffConnection(watcher.ConnectionResult.Connection, true);
        }

        public static void LogOffConnection(Connection connection)
        {
            LogOffConnection(connection, false);
        }

        public static void LogOffConnection(Connection connection, bool forceDisableMessage, BaseEmbeddedView view)
        {
            if (connection == null)
                return;
            if (!forceDisableMessage && !OptionManager.Options.DisableLogoffConfirmationMessage &&
                UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.LogOffX, connection.HostUserName)) ==
                DialogResult.No)
            {
                return;
            }

            // Standard on the connection means use the application-wide method. Example:
            // connection Standard and option AgentThenMacro resolve to AgentThenMacro.
            RDPLogOffMethod logOffMacroMethod = connection.RDP.RDPLogOffMethod;
            if (logOffMacroMethod == RDPLogOffMethod.Standard)
            {
                logOffMacroMethod = OptionManager.Options.RDPLogOffMethod;
            }

            // The agent is tried only for jump views that report it available; AgentOnly with no
            // agent ends with no logoff at all, while AgentThenMacro falls through to the macro.
            if (view is IJumpView jumpView && (logOffMacroMethod == RDPLogOffMethod.AgentThenMacro ||
                                               logOffMacroMethod == RDPLogOffMethod.AgentOnly))
            {
                if (jumpView.IsAgentLogOffAvailable)
                {
                    jumpView.LogOff();
                    return;
                }
            }

            // Any method other than ForceMacroOnly or AgentThenMacro sends no macro.
            if (logOffMacroMethod == RDPLogOffMethod.ForceMacroOnly || logOffMacroMethod == RDPLogOffMethod.AgentThenMacro)
            {
                view.LogOffMacro();
                return;
            }
        }

        public static void LogOffConnection(Connection connection, bool forceDisableMessage)
        {
            if (connection == null)
                return;
            if (!forceDisableMessage && !OptionManager.Options.DisableLogoffConfirmationMessage &&
                UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.LogOffX, connection.HostUserName)) ==
                DialogResult.No)
            {
                return;
            }
                
            // Null when no embedded view exists for the connection or it is not a
            // BaseEmbeddedView; the macro step below is then skipped.
            BaseEmbeddedView view =  EmbeddedViewService.GetEmbeddedView(connection) as BaseEmbeddedView;

            RDPLogOffMethod logOffMacroMethod = connection.RDP.RDPLogOffMethod;
            if (logOffMacroMethod == RDPLogOffMethod.Standard)
            {
                logOffMacroMethod = OptionManager.Options.RDPLogOffMethod;
            }

            if (view is IJumpView jumpView && (logOffMacroMethod == RDPLogOffMethod.AgentThenMacro ||
                                               logOffMacroMethod == RDPLogOffMethod.AgentOnly))
            {
                if (jumpView.IsAgentLogOffAvailable)
                {
                    jumpView.LogOff();
                    return;
                }
            }
            
            if (logOffMacroMethod == RDPLogOffMethod.ForceMacroOnly || logOffMacroMethod == RDPLogOffMethod.AgentThenMacro)
            {
                view?.LogOffMacro();
                return;
            }
        }
    }
}
