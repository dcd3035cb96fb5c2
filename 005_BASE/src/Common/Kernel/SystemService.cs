/*
 * Exposes system facts (company and version strings, a development-computer flag, the running
 * bitness) as static properties. Each read goes to the registered ISystemService, so nothing is
 * cached here and every value is whatever the service returns at that moment.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;
    using System.Diagnostics;

    // Static access to the registered ISystemService (see ServiceContainer).
    public static class SystemService
    {
        public static ISystemService Instance => ServiceContainer.Resolve<ISystemService>();

        public static string AssemblyCompany
        {
            get => Instance.AssemblyCompany;
        }

        public static string AssemblyVersion
        {
            get => Instance.AssemblyVersion;
        }

        public static bool IsDevelopmentComputer
        {
            get => Instance.IsDevelopmentComputer;
        }

        public static string RunningArchitectureBit
        {
            get => Instance.RunningArchitectureBit;
        }
    }
}
