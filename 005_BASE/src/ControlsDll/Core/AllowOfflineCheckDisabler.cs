/*
 * Turns off the offline manager's offline check from construction until disposal, for use in a
 * using block.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class AllowOfflineCheckDisabler : IDisposable
    {
        public AllowOfflineCheckDisabler()
        {
            OfflineManager.AllowOfflineCheck = false;
        }

        public void Dispose()
        {
            // This sets true rather than restoring the earlier value, so a nested instance
            // re-enables the check when it is disposed, before the outer one is.
            OfflineManager.AllowOfflineCheck = true;
        }
    }
}
