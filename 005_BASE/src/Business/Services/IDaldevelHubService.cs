/*
 * Declares the contract for a hub service: connecting with a host, master key and connection
 * identifier, logging a client in, and reading vaults and entries from a hub instance. The
 * importer client and its logged-in flag are exposed as state shared by the service's callers.
 */
using System;
using System.Net.NetworkInformation;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IDaldevelHubService : IService
    {
        bool IsLoggedToImporter { get; set; }

        IRDMOClient HubClientImporter { get; }

        bool ConnectToHub(string host, string masterKey, Guid connectionID);

        HubEntry[] GetEntries(HubInstance instance, Guid vaultID);

        HubEntry GetEntry(HubInstance instance, Guid id);

        HubVault GetVault(HubInstance instance, Guid id);

        HubVault[] GetVaults(HubInstance instance);

        bool LoginToLucid(IRDMOClient hubClient, string username = null);
    }
}
