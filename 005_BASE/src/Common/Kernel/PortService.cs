/*
 * Picks a random port through the registered IPortService, with the range and exclusion rules
 * passed as parameters.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered IPortService (see ServiceContainer).
    public static class PortService
    {
        public static IPortService Instance => ServiceContainer.Resolve<IPortService>();

        /// <summary>
        /// Every argument is forwarded explicitly. The defaults here (10000 to 65535, the three
        /// exclusions on, no custom list, no in-use check) are therefore the ones facade callers
        /// get.
        /// </summary>
        public static int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false) => Instance.RandomPort(fromValue, toValue, excludeWellKnownPorts, excludeRegisteredPorts, excludeSessionsPorts, excludedCustomPorts, checkPortInUse);
    }
}
