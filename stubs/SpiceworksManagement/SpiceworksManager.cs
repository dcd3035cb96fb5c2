// Stand-in for the vendor's Spiceworks integration library (Daldevel.SpiceworksManagement), which is not part of this
// program: there is no Spiceworks client here, so nothing raises these events; the log manager subscribes to them.
using System;

namespace Daldevel.SpiceworksManagement
{
    public static class SpiceworksManager
    {
        public static event EventHandler<ApiEventArgs> OnApiError;

        public static event EventHandler<LogEventArgs> OnLogSilent;

        /// <summary>An error answered by the Spiceworks API.</summary>
        public class ApiEventArgs : EventArgs
        {
            public ApiEventArgs(string message)
            {
                Message = message;
            }

            public string Message { get; }
        }

        /// <summary>An error to log without showing it.</summary>
        public class LogEventArgs : EventArgs
        {
            public LogEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }

        internal static void RaiseApiError(string message)
        {
            OnApiError?.Invoke(null, new ApiEventArgs(message));
        }

        internal static void RaiseLogSilent(Exception exception)
        {
            OnLogSilent?.Invoke(null, new LogEventArgs(exception));
        }
    }
}
