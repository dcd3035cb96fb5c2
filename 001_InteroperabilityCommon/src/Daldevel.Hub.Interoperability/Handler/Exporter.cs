using System;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Document;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Handler
{
    /// <summary>
    /// Static pass-throughs to a HubInstance. The instance must not be null, and its result is
    /// returned unchanged.
    /// </summary>
    public static class Exporter
    {
        /// <summary>
        /// Retrieve an entry using the provided hub entry ID
        /// </summary>
        /// <param name="hubEntryId"></param>
        /// <param name="output"></param>
        /// <param name="getPassword"></param>
        /// <returns></returns>
        public static HubRequestResult<HubEntry> GetEntry(HubInstance instance, Guid hubEntryID, string output = null, bool getPassword = false)
        {
            return instance.GetEntry(hubEntryID, getPassword);
        }

        /// <summary>
        /// Retrieve all the available vault from the hub
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        public static HubRequestResult<HubVault[]> GetVaults(HubInstance instance, string output = null)
        {
            return instance.GetVaults();
        }

        /// <summary>
        /// Retrieve a vault using the provided ID
        /// </summary>
        /// <param name="vaultId"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static HubRequestResult<HubVault> GetVault(HubInstance instance, Guid vaultID, string output = null)
        {
            return instance.GetVault(vaultID);
        }

        /// <summary>
        /// Add a vault into the hub
        /// </summary>
        /// <param name="vault"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static HubRequestResult<HubVault> AddVault(HubInstance instance, HubVault vault, string output = null)
        {
            return instance.AddVault(vault);
        }

        /// <summary>
        /// Delete a vault using the specified ID
        /// </summary>
        /// <param name="hubVaultId"></param>
        /// <param name="output"></param>
        public static HubRequestResult<bool> DeleteVault(HubInstance instance, Guid vaultID, string output = null)
        {
            return instance.DeleteVault(vaultID);
        }
    }
}
