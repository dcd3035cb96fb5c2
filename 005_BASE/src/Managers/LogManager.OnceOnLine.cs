using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class LogManager
    {
        /// <summary>
        /// Keys are never removed, so each source line logs each exception type at most once per
        /// run.
        /// </summary>
        private static readonly HashSet<string> loggedLines = new HashSet<string>();

        /// <summary>
        /// Logs the exception as <see cref="LogDebug(Exception, bool, bool)"/> does (no prompt); with
        /// <paramref name="onlyOnceOnLine"/>, only the first exception of each kind raised at the calling source line
        /// is logged, so that code run over and over (a timer, a refresh) does not fill the log.
        /// </summary>
        public static bool LogDebug(Exception exception, bool? onlyOnceOnLine, [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLineNumber = 0)
        {
            // Nothing is logged for a null exception.
            if (exception == null)
            {
                return false;
            }

            // A null or false value logs every time.
            if (onlyOnceOnLine == true)
            {
                // The exception type is part of the key, so a different exception from the same
                // line is still logged once.
                string key = callerFilePath + ":" + callerLineNumber + ":" + exception.GetType().FullName;
                lock (loggedLines)
                {
                    if (!loggedLines.Add(key))
                    {
                        // This exception was already logged from here, so it is not logged again.
                        return false;
                    }
                }
            }

            // The third argument cannot be a string, so this binds to the (Exception, bool, bool)
            // overload without prompting.
            return LogDebug(exception, false, false);
        }

        /// <summary>
        /// Logs a silent error without prompting; with <paramref name="logInApp"/> it also goes to the application's
        /// own log (the local log database) whatever the local log option says.
        /// </summary>
        public static void LogSilentError(string message, bool? logInApp)
        {
            // A false of type bool binds to LogSilentError(string, bool), not back to this method.
            LogSilentError(message, false);

            // LogSilentError(string, bool) puts the message in the local log database for the Database and
            // FileAndDatabase options only; the other options get it there too when it must show in the application.
            LocalLogRecordType record = Kernel.OptionService.Options.LocalLogRecord;
            if (logInApp == true && !string.IsNullOrEmpty(message) && record != LocalLogRecordType.FileAndDatabase && record != LocalLogRecordType.Database)
            {
                LocalLogManager.InsertLog(LocalLogType.SilentError, message);
            }
        }
    }
}
