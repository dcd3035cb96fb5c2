/*
 * Starts an update check through the registered IUpdateService and returns its Task<Version>
 * without awaiting it, so the caller decides whether to await. silent and startup are passed
 * through unchanged.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using System.Threading.Tasks;
    using System;

    // Static access to the registered IUpdateService (see ServiceContainer).
    public static class UpdateService
    {
        public static IUpdateService Instance => ServiceContainer.Resolve<IUpdateService>();

        public static Task<Version> CheckForUpdateAsync(bool silent, bool startup) => Instance.CheckForUpdateAsync(silent, startup);
    }
}
