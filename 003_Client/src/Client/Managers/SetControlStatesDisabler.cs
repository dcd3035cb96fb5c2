using System;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // Holds back the main form's control state refreshes while a batch of changes runs (using block); the states
    // are refreshed once at the end when asked.
    public sealed class SetControlStatesDisabler : IDisposable
    {
        private readonly bool refreshOnDispose;
        private bool disposed;

        public SetControlStatesDisabler(bool refreshOnDispose)
        {
            this.refreshOnDispose = refreshOnDispose;
            UIManager.FrmMain?.DisableSetControlStates();
        }

        public void Dispose()
        {
            if (this.disposed)
                return;

            this.disposed = true;
            UIManager.FrmMain?.EnableSetControlStates(this.refreshOnDispose);
        }
    }
}
