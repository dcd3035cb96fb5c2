using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Runs remote commands (remote tools) on this computer: each command name is bound to a handler that takes
    /// the entry's context and the command's parameter. Data sources that run the commands on a server use their own
    /// way (<c>BaseConnectionDataSource.ExecuteRemoteCommand</c>).
    /// </summary>
    public static class RemoteCommandDispatcher
    {
        private static readonly Dictionary<string, Func<ConnectionContext, object, object>> handlers =
            new Dictionary<string, Func<ConnectionContext, object, object>>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string commandName, Func<ConnectionContext, object, object> handler)
        {
            if (string.IsNullOrEmpty(commandName))
            {
                throw new ArgumentNullException(nameof(commandName));
            }

            lock (handlers)
            {
                handlers[commandName] = handler ?? throw new ArgumentNullException(nameof(handler));
            }
        }

        public static bool IsRegistered(string commandName)
        {
            lock (handlers)
            {
                return !string.IsNullOrEmpty(commandName) && handlers.ContainsKey(commandName);
            }
        }

        /// <summary>
        /// Runs the command; <paramref name="local"/> tells that it was sent here because the data source does not
        /// run commands itself. An unknown command is an error.
        /// </summary>
        public static T ExecuteCommand<T, U>(string commandName, ConnectionContext context, U parameter, bool local = false)
        {
            Func<ConnectionContext, object, object> handler;
            lock (handlers)
            {
                if (string.IsNullOrEmpty(commandName) || !handlers.TryGetValue(commandName, out handler))
                {
                    throw new NotSupportedException($"The remote command \"{commandName}\" is not available on this computer.");
                }
            }

            object result = handler(context, parameter);
            return result is T typed ? typed : default(T);
        }
    }
}
