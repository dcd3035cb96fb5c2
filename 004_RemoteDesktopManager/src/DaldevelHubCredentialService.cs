/*
 * Exposes the credential manager's vault lookup as a named service, and GetVault passes the
 * instance and vault ID through unchanged and returns the manager's result.
 */
using Devolution.RemoteDesktopManager.Managers;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Instances;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DaldevelHubCredentialService : IDaldevelHubCredentialService
    {
        public string ServiceName => "DaldevelHubCredentialService";

        public DaldevelHubCredentialService()
        {
        }

        public HubVault GetVault(HubInstance instance, Guid id)
        {
            return DaldevelHubCredentialManager.GetVault(instance, id);
        }
    }
}
