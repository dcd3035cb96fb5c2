using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The sign-in to the cloud account for Hub credential entries is done by the other DaldevelHubCredentialManager
    /// (namespace Devolution.RemoteDesktopManager.Managers); callers in this namespace reach it through here.
    /// </summary>
    public static partial class DaldevelHubCredentialManager
    {
        public static bool Login(IRDMOClient cloudClient, string userName = null)
        {
            return Devolution.RemoteDesktopManager.Managers.DaldevelHubCredentialManager.Login(cloudClient, userName);
        }
    }
}
