using System;

namespace Client
{
    /// <summary>
    /// Shows the wait message while a block runs: <c>using (new WaitProgressHandler(message)) { ... }</c>. The message
    /// appears only when the block lasts longer than the delay, and goes away when the block ends.
    /// </summary>
    public sealed class WaitProgressHandler : IDisposable
    {
        public const int DefaultDelay = 500;

        private bool disposed;

        public WaitProgressHandler(string message) : this(message, DefaultDelay)
        {
        }

        public WaitProgressHandler(string message, int delay)
        {
            Daldevel.RemoteDesktopManager.Kernel.UIService.ShowWaitProgress(message, delay);
        }

        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            Daldevel.RemoteDesktopManager.Kernel.UIService.HideWaitProgress();
        }
    }
}
