using System;
using System.Threading;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// While one is alive, errors that would take the data source offline (see ErrorManager.HandleError) are only
    /// reported: used where an error is logged from code that must not switch the data source.
    /// </summary>
    public sealed class GoOfflineDisabler : IDisposable
    {
        private static int count;
        private bool disposed;

        public GoOfflineDisabler()
        {
            Interlocked.Increment(ref count);
        }

        /// <summary>True while some code has disabled going offline.</summary>
        public static bool IsActive => Volatile.Read(ref count) > 0;

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Interlocked.Decrement(ref count);
            }
        }
    }
}
