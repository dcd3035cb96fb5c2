/*
 * Reads clipboard text through the registered IClipboardService, resolved on each call, and
 * returns whatever string it gives.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;
    using System;

    // Static access to the registered IClipboardService (see ServiceContainer).
    public static class ClipboardService
    {
        public static IClipboardService Instance => ServiceContainer.Resolve<IClipboardService>();

        public static string GetText() => Instance.GetText();
    }
}
