using System;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Document;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Handler
{
    /// <summary>
    /// Static pass-throughs that write to a HubInstance. The instance and the entry or vault must
    /// not be null.
    /// </summary>
    public static class Importer
    {
        #region Entries

        /// <summary>
        /// Add an entry into the hub
        /// </summary>
        /// <param name="hubEntry"></param>
        /// <returns></returns>
        public static HubRequestResult<HubEntry> AddEntry(HubInstance instance, HubEntry hubEntry)
        {
            return instance.AddEntry(hubEntry, hubEntry.Documentation);
        }

        /// <summary>
        /// Get the details of a document using the specified Id
        /// </summary>
        /// <param name="documentEntryID"></param>
        /// <returns></returns>
        public static HubRequestResult<DocumentEntry> GetDocument(HubInstance instance, Guid documentEntryID)
        {
            return instance.GetDocument(documentEntryID);
        }

        /// <summary>
        /// Update an entry using the specified Hub Entry ID
        /// </summary>
        /// <param name="hubEntry"></param>
        /// <returns></returns>
        public static HubRequestResult<HubEntry> UpdateEntry(HubInstance instance, HubEntry hubEntry, AssetEntry assetEntry)
        {
            return instance.UpdateEntry(hubEntry, assetEntry, hubEntry.Documentation, true);
        }

        #endregion
        #region Vault

        /// <summary>
        /// Add the specified vault into the server
        /// </summary>
        /// <param name="hubVault"></param>
        /// <returns></returns>
        public static HubRequestResult<HubVault> AddVault(HubInstance instance, HubVault hubVault)
        {
            return instance.AddVault(hubVault);
        }

        /// <summary>
        /// Update a vault
        /// </summary>
        /// <param name="hubVault"></param>
        /// <returns></returns>
        public static HubRequestResult<HubVault> UpdateVault(HubInstance instance, HubVault hubVault, AssetRepository assetRepository)
        {
            return instance.UpdateVault(hubVault, assetRepository);
        }
        #endregion
    }
}
