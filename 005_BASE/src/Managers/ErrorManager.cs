using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Tells what an error is (looking through inner and aggregated exceptions) and handles those that need no
    /// report: a cancelled prompt, or a server out of reach, for which the program goes offline when it can.
    /// </summary>
    public static class ErrorManager
    {
        /// <summary>SQL Server errors that mean the server or the database could not be reached or signed in to.</summary>
        private static readonly int[] SqlConnectionErrors = { -2, -1, 2, 53, 64, 233, 4060, 10053, 10054, 10060, 10061, 11001, 18456, 40613 };

        /// <summary>
        /// True when nothing more is to be done about the error: the user cancelled, or the data source could not be
        /// reached and the program is now offline.
        /// </summary>
        public static bool HandleError(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            if (IsException<UserCancelConnectionException>(exception))
            {
                return true;
            }

            GoOfflineException goOffline = Find<GoOfflineException>(exception).FirstOrDefault();
            if ((goOffline != null || IsException<TryGoOfflineException>(exception)) && GoOfflineDisabler.IsActive)
            {
                // Going offline is disabled here: the error is only reported.
                return false;
            }

            if (goOffline != null)
            {
                if (OfflineManager.IsOffline)
                {
                    return true;
                }

                if (goOffline.DisablePrompt && OfflineManager.IsSupported)
                {
                    OfflineManager.GoOffline(ConnectionService.DataSource);
                    return true;
                }

                return OfflineManager.GoOfflineFromException();
            }

            if (IsException<TryGoOfflineException>(exception))
            {
                return OfflineManager.GoOfflineFromException();
            }

            return false;
        }

        /// <summary>True when the error, or one it wraps, is a <typeparamref name="T"/> whose message holds one of <paramref name="messages"/> (any message when none given).</summary>
        public static bool IsException<T>(Exception exception, params string[] messages) where T : Exception
        {
            return Find<T>(exception).Any(e => messages == null || messages.Length == 0 || messages.Any(m => !string.IsNullOrEmpty(m) && (e.Message ?? string.Empty).IndexOf(m, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        /// <summary>True when the error comes from the network or from a database server that could not be reached.</summary>
        public static bool IsSqlConnectionTypeException(Exception exception)
        {
            if (IsSQLException(exception, SqlConnectionErrors))
            {
                return true;
            }

            if (Find<MySqlException>(exception).Any(e => e.ErrorCode == MySqlErrorCode.UnableToConnectToHost || e.ErrorCode == MySqlErrorCode.AccessDenied || e.ErrorCode == MySqlErrorCode.UnknownDatabase))
            {
                return true;
            }

            return IsException<SocketException>(exception) || IsException<TimeoutException>(exception) || IsException<WebException>(exception) || IsException<IOException>(exception);
        }

        /// <summary>True when the error is a SQL Server (or MySQL) error with one of the numbers given (any number when none given).</summary>
        public static bool IsSQLException(Exception exception, params int[] errorCodes)
        {
            bool Matches(int number) => errorCodes == null || errorCodes.Length == 0 || errorCodes.Contains(number);

            return Find<SqlException>(exception).Any(e => e.Errors.Cast<SqlError>().Any(error => Matches(error.Number)) || Matches(e.Number))
                || Find<MySqlException>(exception).Any(e => Matches(e.Number));
        }

        private static IEnumerable<T> Find<T>(Exception exception) where T : Exception
        {
            var pending = new Stack<Exception>();
            if (exception != null)
            {
                pending.Push(exception);
            }

            while (pending.Count > 0)
            {
                Exception current = pending.Pop();
                if (current is T match)
                {
                    yield return match;
                }

                if (current is AggregateException aggregate)
                {
                    foreach (Exception inner in aggregate.InnerExceptions)
                    {
                        pending.Push(inner);
                    }
                }
                else if (current.InnerException != null)
                {
                    pending.Push(current.InnerException);
                }
            }
        }
    }
}
