/*
 * Picks a random port between fromValue and toValue, 10000 and 65535 by default. It can skip
 * well-known, registered, session, custom and in-use ports.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPortService : IService
    {
        int RandomPort(int fromValue = 10000, int toValue = 65535, bool excludeWellKnownPorts = true, bool excludeRegisteredPorts = true, bool excludeSessionsPorts = true, int[] excludedCustomPorts = null, bool checkPortInUse = false);
    }
}
