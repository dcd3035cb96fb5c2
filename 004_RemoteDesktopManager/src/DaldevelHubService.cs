/*
 * Offers Hub operations as a service by passing each call to the static credential manager or
 * importer manager and adding no logic of its own. The client and login flag read and write the
 * importer manager's static state, so changing them here changes them for every importer caller.
 */
using Devolution.RemoteDesktopManager.Managers;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager.RDMOProxy;
using System;
using Daldevel.RemoteDesktopManager.Managers;
using DaldevelHubCredentialManager = Devolution.RemoteDesktopManager.Managers.DaldevelHubCredentialManager;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class DaldevelHubService : IDaldevelHubService
    {
        /// <summary>
        /// Returns the same client the importer manager creates on first use and uses in Connect.
        /// </summary>
        public IRDMOClient HubClientImporter => DaldevelHubImporterManager.HubClientImporter;
        public bool IsLoggedToImporter
        {
            get => DaldevelHubImporterManager.IsLogged;
            set => DaldevelHubImporterManager.IsLogged = value;
        }

        public string ServiceName => "DaldevelHubService";

        public bool ConnectToHub(string host, string masterKey, Guid connectionID)
        {
            return DaldevelHubCredentialManager.ConnectToHub(host, masterKey, connectionID);
        }

        public HubEntry[] GetEntries(HubInstance instance, Guid vaultID)
        {
            return DaldevelHubCredentialManager.GetEntries(instance, vaultID);
        }

        public HubEntry GetEntry(HubInstance instance, Guid id)
        {
            return DaldevelHubCredentialManager.GetEntry(instance, id);
        }

        public HubVault GetVault(HubInstance instance, Guid id)
        {
            return DaldevelHubCredentialManager.GetVault(instance, id);
        }

        /// <summary>
        /// Vault listing goes through the importer manager, so a failure shows an error to the user
        /// and returns null.
        /// </summary>
        public HubVault[] GetVaults(HubInstance instance)
        {
            return DaldevelHubImporterManager.GetVaults(instance);
        }

        /// <summary>
        /// Logs in only through the given client, and the result is whatever the credential
        /// manager's Login returns.
        /// </summary>
        public bool LoginToLucid(IRDMOClient hubClient, string username = null)
        {
            return DaldevelHubCredentialManager.Login(hubClient);
        }
    }
}
