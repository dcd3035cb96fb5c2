/*
 * Runs the configured hooks around a connection's lifecycle: the initial prompt, before connect,
 * after connect and after disconnect. Each public entry point returns false for a null connection.
 * Otherwise it sends the connection's ConnectionEventInfo through Execute and then adds its own
 * steps: Wake-on-LAN with a reachability probe, port knocking, or a delayed typing macro. A
 * delayed macro is scheduled on a MacroExecutionTimer, which carries the connection to the Elapsed
 * handler. The class keeps no fields; each timer holds its own connection reference.
 */
using System;
using System.Timers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class EventManager
    {
        /// <summary>
        /// The result of Execute is ignored, so this returns true for any non-null connection, and
        /// the macro is scheduled even when the event failed.
        /// </summary>
        public static bool ExecuteOnAfterConnect(Connection connection)
        {
            if (connection == null) return false;
            Execute(connection.Events.GetAfterConnectEvent(), connection);
            if (connection.Events.AfterConnectionTypingMacroEnabled)
            {
                ExecuteTypingMacro(connection);
            }
            return true;
        }

        public static bool ExecuteOnAfterDisconnect(Connection connection)
        {
            if (connection == null) return false;
            var eventInfo = connection.Events.GetAfterDisconnectEvent();

            // Check-in runs before the disconnect event and receives the connection found by ID,
            // not the instance passed in.
            ActionService.CheckInAutomaticallyOnClose(ConnectionManager.FindConnection(connection.ID, null));
            var result = Execute(eventInfo, connection);
        

            if (!ArrayUtils.IsNullOrEmpty(connection.Events.AfterDisconnectionPortKnocks))
            {
                // The interval is configured in seconds and converted to milliseconds, so a value
                // of 2 becomes 2000.
                PortKnockManager.Knock(new PortKnockInfo()
                {
                    Host = connection.Host,
                    Knocks = connection.Events.AfterDisconnectionPortKnocks,
                    VerboseLevel = connection.Events.AfterDisconnectionPortKnockVerboseLevel,
                    Interval = connection.Events.AfterDisconnectionPortKnockInterval*1000,
                    Protocol = connection.Events.AfterDisconnectionPortKnockProtocol
                });
                UIService.ShowWaitingForPortKnock();
            }

            // Only the event's result is returned; port knocking has no effect on it.
            return result;
        }

        public static bool ExecuteOnBeforeConnect(Connection connection)
        {
            if (connection == null) return false;

            // The event runs first, but its result is returned only if the Wake-on-LAN checks
            // below pass, since any failure there returns false early.
            var result = Execute(connection.Events.GetBeforeConnectEvent(false), connection);

			switch (connection.Events.BeforeConnectionPowerOnMode)
			{
				case BeforeConnectionPowerOnMode.None:
					break;

				case BeforeConnectionPowerOnMode.WakeOnLan:

                    if (!PingManager.WakeUp(connection))
                    {
						UIService.ShowErrorMessage(MsgResources.WakeOnLANFailedPleaseVerifyYourSettings, false);
                        return false;
                    }

					int port;
					// A port below 1 is treated as unset, so the connection type's default port is
					// probed instead.
					if (connection.HostPort < 1)
					{
						port = ConnectionTypeManager.GetDefaultPort(connection);
					}
					else
					{
						port = connection.HostPort;
					}

					bool scanPortResult = false;

					UIService.ShowWaitProgress(string.Format(MsgResources.TryingToReachHostOnPortX, port), () =>
						{
							int retry = 0;
							// The loop makes up to retry count + 1 attempts and stops at the first
							// success. With a count of 2 it makes at most three scans. It writes
							// the captured scanPortResult, which is checked after the progress
							// call.
							while (!scanPortResult && retry <= (connection.Events.BeforeConnectionWOLRetryCount))
							{
								retry += 1;
								scanPortResult = PingManager.ExecutePortScan(connection.Host, port, connection.Events.BeforeConnectionWOLPortScanTimeout);
							}
						}, null);

					if (!scanPortResult)
					{
						UIService.ShowErrorMessage(string.Format(MsgResources.TheHostIsUnreachableOnPortX, port), false);
						return false;
					}
					break;
			}

            // Knocks are sent only for a non-empty list, and only once the power-on mode has
            // either been skipped or succeeded.
            if (!ArrayUtils.IsNullOrEmpty(connection.Events.BeforeConnectionPortKnocks))
            {
                PortKnockManager.Knock(new PortKnockInfo()
                {
                    Host = connection.Host,
                    Knocks = connection.Events.BeforeConnectionPortKnocks,
                    VerboseLevel = connection.Events.BeforeConnectionPortKnockVerboseLevel,
                    Interval = connection.Events.BeforeConnectionPortKnockInterval*1000,
                    Protocol = connection.Events.BeforeConnectionPortKnockProtocol
                });
                UIService.ShowWaitingForPortKnock();
            }

            return result;
        }

        public static bool ExecuteOnConnectionInit(Connection connection)
        {
            if (connection == null) return false;
            // When the prompt is flagged as late, this returns true without prompting. Otherwise
            // the prompt's outcome decides whether the connection proceeds.
            return connection.Events.BeforeConnectionPromptMessageLate || PromptBeforeConnectionMessage(connection.Events);
        }

        public static void ExecuteTypingMacro(Connection connection)
        {
            // Returns early when the selected mode lacks its macro text or macro ID. Any other
            // mode still schedules the timer, but the handler's switch then does nothing for it.
            if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.TypingMacro)
            {
                if (string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacro))
                    return;
            }
            else if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.Macro)
            {
                if (string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacroID))
                    return;
            }

            var executeTimer = new MacroExecutionTimer(connection);
            executeTimer.Elapsed += ExecuteTimer_Elapsed;

            // Fix a race condition where the macro is executed before the tab is switched (adding 1/2 second)
            // Doing it here instead of inside ExecuteMacroScript allows to not delay the execution when called explicitly.
			executeTimer.Interval = 500 + connection.Events.AfterConnectionTypingMacroInitialDelay * 1000;
			// With an initial delay of 3 seconds, the timer fires after 500 + 3000 = 3500 ms.
			executeTimer.Start();
        }

        public static bool PromptBeforeConnectionMessage(ConnectionEvents events)
        {
            // A message without a passcode is only shown and always lets the connection continue.
            if (!string.IsNullOrEmpty(events.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(events.BeforeConnectionPassCode))
            {
                UIService.ShowMessage(events.BeforeConnectionPromptMessage);
                return true;
            }
            // With neither a message nor a passcode set, this returns true without any UI. When a
            // passcode is set, UIService's prompt result decides.
            return (string.IsNullOrEmpty(events.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(events.BeforeConnectionPassCode)) || UIService.PromptBeforeConnectionMessage(events);
        }

        /// <summary>
        /// Returns false only for a null event or a macro script the user lacks rights to run.
        /// Every other event type returns true, whatever the command or copy actually does.
        /// </summary>
        private static bool Execute(ConnectionEventInfo info, Connection connection)
        {
            if (info == null) return false;
            switch (info.EventType)
            {
                case ConnectionEventType.NoEvent:
                    return true;
                case ConnectionEventType.CommandLine:
                    BusinessHelper.RunCommandLine(info.CommandLine, info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, true, info.Pause);
                    return true;
                case ConnectionEventType.Script:
                    // Scripts go through the same command-line runner with the same options; only
                    // the file name replaces the command line.
                    BusinessHelper.RunCommandLine(info.ScriptFileName, info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, true, info.Pause);
                    return true;
                case ConnectionEventType.Prompt:
                    if (!string.IsNullOrEmpty(info.PromptMessage))
                        UIService.ShowMessage(info.PromptMessage);
                    return true;
                case ConnectionEventType.MacroScript:
                    var scriptConnection = ConnectionManager.FindConnection(info.MacroScriptConnectionID);
                    // A referenced macro connection that no longer exists is treated as success,
                    // so it does not block the caller.
                    if (scriptConnection == null) return true;

                    if (SecurityRoleManager.CanExecute(scriptConnection, false) != CanExecuteResult.Yes)
                    {
                        UserNotificationService.ShowStatusToolTip(ApplicationService.ApplicationName, String.Format(MsgResources.UnableToResolveCredentialXYouDoNotHaveTheRequiredRights, scriptConnection.NameFormatted), ImageResources.RibbonCredentialsLarge);
                        return false;
                    }

                    ActionService.ExecuteMacroScript(connection, scriptConnection ,ExecuteMacroScriptMode.MustSucceed);
                    return true;
                case (ConnectionEventType.Clipboard):
                    // Variables in the clipboard text are expanded before copying.
                    ClipboardManager.Copy(VariableManager.ExpandVariables(info.CopyToClipboard), false);
                    return true;
                default:
                    return true;
            }
        }

        private static void ExecuteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var timer = sender as Timer;
            // Stopping first makes the macro run once, since a System.Timers.Timer repeats by
            // default.
            timer.Stop();

            var timerEx = timer as MacroExecutionTimer;
            // Only a MacroExecutionTimer carries the connection this handler needs, so any other
            // timer is ignored.
            if (timerEx == null)
                return;

            switch (timerEx.Connection.Events.AfterConnectionMode)
            {
                case AfterConnectionMacroMode.TypingMacro:
                    if (!OptionManager.Options.DisableExecuteTypingMacroBalloon)
                    {
						var s = string.Format(MsgResources.ExecutingMacroForX, timerEx.Connection.NameFormatted);
						UserNotificationService.ShowStatusToolTip(ApplicationService.ApplicationName, s, ImageResources.RibbonExecuteMacroLarge);
                    }

					// Keys are sent with the configured per-key and per-command delays, and
					// password sending is allowed only as SecurityManager permits.
					SendKeyManager.Send(timerEx.Connection.Events.AfterConnectionTypingMacro, timerEx.Connection.Events.AfterConnectionTypingMacroDelayValue, timerEx.Connection.Events.AfterConnectionTypingMacroCommandDelayValue, timerEx.Connection, SecurityManager.AllowSendKeyPassword);
                    break;
                case AfterConnectionMacroMode.Macro:
					// Here the macro ID is resolved to a connection, and that macro is run against
					// the connection that just connected.
					ActionService.ExecuteTypingMacro(ConnectionManager.FindConnection(timerEx.Connection.Events.AfterConnectionTypingMacroID), ExecuteMacroScriptMode.MustSucceed,timerEx.Connection );
                    break;
            }
        }

        /// <summary>
        /// Subclasses the timer so the Elapsed handler can reach the connection, which
        /// ElapsedEventArgs does not provide.
        /// </summary>
        class MacroExecutionTimer : Timer
        {
            private readonly Connection connection;

            public MacroExecutionTimer(Connection connection)
            {
                this.connection = connection;
            }

            public Connection Connection
            {
                get { return connection; }
            }
        }
    }
}
