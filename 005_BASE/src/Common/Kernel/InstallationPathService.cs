/*
 * Looks up the full path of an external application by name through the registered
 * IInstallationPathService. The service is resolved anew on every call.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IInstallationPathService (see ServiceContainer).
    public static class InstallationPathService
    {
        public static IInstallationPathService Instance => ServiceContainer.Resolve<IInstallationPathService>();

        public static string GetFullPathForApplication(string applicationName) => Instance.GetFullPathForApplication(applicationName);
    }
}
