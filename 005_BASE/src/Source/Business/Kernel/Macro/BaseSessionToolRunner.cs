/*
 * Runs a session tool's after-connection typing macro once a delay has passed. Execute starts a
 * MacroExecutionTimer that carries both connections. When it fires, the handler stops it, may show
 * a status tooltip, then sends the macro keystrokes through SendKeyService. Execute always returns
 * null, so its caller gets no result for the macro.
 */
using System.Timers;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class BaseSessionToolRunner
    {
        public abstract ToolExecuteResult Execute(Connection sessionToolConnection, Connection session);
    }

    public class MacroSessionToolRunner : BaseSessionToolRunner
    {
        public override ToolExecuteResult Execute(Connection sessionToolConnection, Connection session)
        {
            // With no macro text nothing is scheduled.
            if (string.IsNullOrEmpty(sessionToolConnection.Events.AfterConnectionTypingMacro))
            {
                return null;
            }

            var timer = new MacroExecutionTimer(session, sessionToolConnection);
            timer.Elapsed += ExecuteTimer_Elapsed;
            // Interval is in milliseconds: 500 plus the initial delay in seconds times 1000. A
            // 3-second delay gives 3500 ms.
            timer.Interval = 500 + (sessionToolConnection.Events.AfterConnectionTypingMacroInitialDelay * 1000);
            timer.Start();
            return null;
        }

        private void ExecuteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timer = sender as Timer;
            // System.Timers.Timer repeats by default, so stopping it first makes the macro run
            // only once.
            timer.Stop();

            // Only a MacroExecutionTimer carries the connections the macro needs, so any other
            // sender is ignored.
            var executionTimer = timer as MacroExecutionTimer;
            if (executionTimer == null)
            {
                return;
            }

            // The tooltip needs a session for its name and is suppressed when the option disables
            // it.
            if(executionTimer.Session != null && !OptionService.DisableExecuteTypingMacroBalloon)
            {
                var message = string.Format(MsgResources.ExecutingMacroForX, executionTimer.Session.NameFormatted);
                UserNotificationService.ShowStatusToolTip(ApplicationService.ApplicationName, message, ImageResources.RibbonExecuteMacroLarge);
            }

            // Keystrokes and their delays come from the tool connection and go to the session.
            // SecurityManager decides whether password keystrokes may be sent.
            SendKeyService.Send(executionTimer.SessionToolConnection.Events.AfterConnectionTypingMacro, executionTimer.SessionToolConnection.Events.AfterConnectionTypingMacroDelayValue, executionTimer.SessionToolConnection.Events.AfterConnectionTypingMacroCommandDelayValue, executionTimer.Session, SecurityManager.AllowSendKeyPassword);
        }

        /// <summary>
        /// Elapsed only passes the sender, so this subclass carries both connections through to the
        /// handler.
        /// </summary>
        private class MacroExecutionTimer : Timer
        {
            private readonly Connection session;
            private readonly Connection sessionToolConnection;

            public MacroExecutionTimer(Connection session, Connection sessionToolConnection)
            {
                this.session = session;
                this.sessionToolConnection = sessionToolConnection;
            }

            public Connection Session
            {
                get { return session; }
            }

            public Connection SessionToolConnection
            {
                get { return sessionToolConnection; }
            }
        }
    }
}
