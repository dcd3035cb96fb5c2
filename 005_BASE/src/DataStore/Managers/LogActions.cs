using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;
using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class LogActions
    {
        /// <summary>
        /// Set connections that has been opened longer than X days earlier as closed (X is <see cref="DataSourceSettings.FlagAsClosedAutomaticallyDays"/>)
        /// </summary>
        public static void DoFlagAsClosedAutoRefresh()
        {
            TickManager.ResetTickCounter(nameof(LogActions));

            if (!ConnectionService.IsReady)
                return;

            if (OfflineManager.IsOffline)
                return;

            if (!ConnectionService.DataSource.IsLogged || !DataSourceService.DataSource.Log.IsFlagAsClosedAutomaticallySupported)
                return;

            if (!SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.AdvancedOperation))
                return;

            if (!DataSourceService.DataSourceSettings.FlagAsClosedAutomatically)
                return;

            int days = DataSourceService.DataSourceSettings.FlagAsClosedAutomaticallyDays;
            // Zero or a negative number of days turns the feature off even when it is enabled.
            if (days <= 0)
                return;

            FlagAsClosedAdvancedAutomatic(ConnectionService.DataSource.Log.GetOpenedConnections(), days);
        }

        /// <summary>
        /// Action called when a user request to change the close prompt of the given LogConnection
        /// </summary>
        public static void EditLogClosePrompt(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            var result = UIService.ShowEditConnectionLogCloseConnectionCommentView(connectionLog);

            // The entity is changed in place and saved only if the dialog was not cancelled. The
            // ticket number is overwritten together with the prompt.
            if (!result.Canceled)
            {
                connectionLog.ClosePrompt = result.Message;
                connectionLog.TicketNumber = result.TicketNumber;
                ConnectionService.DataSource.Log.UpdateLog(connectionLog);
            }
        }

        /// <summary>
        /// Action called when a user request to change the a comment in a LogConnection
        /// </summary>
        public static void EditLogEntryComment(ConnectionLogEntity connectionLog)
        {
            // Unlike the prompt editors, this does nothing while offline.
            if (connectionLog == null || OfflineManager.IsOffline)
                return;

            var result = UIService.ShowEditConnectionLogNote(connectionLog);

            if (!result.Canceled)
            {
                connectionLog.Comment = result.Message;
                ConnectionService.DataSource.Log.UpdateLog(connectionLog);
            }
        }

        /// <summary>
        /// Action called when a user request to change the open prompt of the given LogConnection
        /// </summary>
        public static void EditLogOpenPrompt(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;

            var result = UIService.ShowEditConnectionLogOpenConnectionComment(connectionLog);

            if (!result.Canceled)
            {
                connectionLog.Prompt = result.Message;
                connectionLog.TicketNumber = result.TicketNumber;
                ConnectionService.DataSource.Log.UpdateLog(connectionLog);
            }
        }

        /// <summary>
        /// Set the given connection as closed
        /// </summary>
        public static void FlagAsClosed(ConnectionLogEntity connectionLog)
        {
            // Does nothing while offline, which also stops the automatic flagging, since that goes
            // through this method.
            if (connectionLog == null || OfflineManager.IsOffline)
                return;

            LogManager.LogConnectionClosedManual(connectionLog);
        }

        /// <summary>
        /// Action called when a user request to see the close prompt of the given LogConnection
        /// </summary>
        /// <param name="connectionLog"></param>
        public static void ViewLogClosePrompt(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;
            UIService.ShowConnectionLogClosePrompt(connectionLog);
        }

        /// <summary>
        /// Action called when a user request to see the comment of the given LogConnection
        /// </summary>
        /// <param name="connectionLog"></param>
        public static void ViewLogEntry(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;
            UIService.ShowConnectionLogEntryView(connectionLog);
        }

        /// <summary>
        /// Action called when a user request to see the open prompt of the given LogConnection
        /// </summary>
        /// <param name="connectionLog"></param>
        public static void ViewLogOpenPrompt(ConnectionLogEntity connectionLog)
        {
            if (connectionLog == null)
                return;
            UIService.ShowConnectionLogOpenPrompt(connectionLog);
        }


        /// <summary>
        /// A log is flagged once its UTC start time plus the limit has passed. For example, a log
        /// started at 10:00 UTC with a 3-day limit is flagged on the first run after 10:00 UTC
        /// three days later. Logs without a start time are never flagged.
        /// </summary>
        private static void FlagAsClosedAdvancedAutomatic(ConnectionLogEntity[] listConnectionLog, int daysLimit)
        {
            if (ArrayUtils.IsNullOrEmpty(listConnectionLog) || daysLimit <= 0)
                return;

            foreach (var log in listConnectionLog)
            {
                if (log.StartDateTimeUTC.HasValue)
                {
                    if (log.StartDateTimeUTC.Value.AddDays(daysLimit) < DateTime.UtcNow)
                        FlagAsClosed(log);
                }
            }
        }

    }
}
