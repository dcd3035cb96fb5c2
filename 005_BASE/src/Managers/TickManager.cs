using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Tick counters of the periodic tasks (refresh of entry states, closing of old log entries...): each task resets
    /// its counter when it runs, so that the time since its last run can be told.
    /// </summary>
    public static class TickManager
    {
        private static readonly Dictionary<string, DateTime> lastResets = new Dictionary<string, DateTime>(StringComparer.Ordinal);

        /// <summary>Records that the named task has just run.</summary>
        public static void ResetTickCounter(string name)
        {
            lock (lastResets)
            {
                lastResets[name ?? string.Empty] = DateTime.UtcNow;
            }
        }

        /// <summary>The time since the named task last reset its counter; null when it never did.</summary>
        public static TimeSpan? GetTimeSinceReset(string name)
        {
            lock (lastResets)
            {
                return lastResets.TryGetValue(name ?? string.Empty, out DateTime last) ? DateTime.UtcNow - last : (TimeSpan?)null;
            }
        }
    }
}
