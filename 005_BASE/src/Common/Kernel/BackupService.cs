/*
 * Reports backup expiry and support by reading the registered IBackupService on each access. Both
 * flags are read-only here and never cached.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IBackupService (see ServiceContainer).
    public static class BackupService
    {
        public static IBackupService Instance => ServiceContainer.Resolve<IBackupService>();

        public static bool IsExpired
        {
            get => Instance.IsExpired;
        }

        public static bool IsSupported
        {
            get => Instance.IsSupported;
        }
    }
}
