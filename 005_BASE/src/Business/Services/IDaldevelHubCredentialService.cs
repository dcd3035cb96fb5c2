
/*
 * Declares a service contract that fetches one hub vault by instance and identifier.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDaldevelHubCredentialService : IService
    {
        Hub.Interoperability.Entities.HubVault GetVault(Hub.Interoperability.Entities.Instances.HubInstance instance, System.Guid id);
    }
}
