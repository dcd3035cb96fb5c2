/*
 * Gives a disposable object for using blocks; disposing it performs no action.
 */
using System;

namespace Daldevel.RemoteDesktopManager.AddOn.Controls
{
    public class WaitCursor : IDisposable
    {

        public void Dispose()
        {
        }
    }
}
