/*
 * Process-wide static map from a data source ID string to its HubInstance. Each Guid overload
 * converts its ID with Guid.ToString(), which gives the lowercase hyphenated form. A string key
 * therefore matches a Guid only when it uses that exact text. Get throws when the key is absent,
 * so callers pair it with Has.
 */
using System;
using System.Collections.Generic;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Registry for data source-scoped Hub instances to support multiple Hub instances across different data sources.
    /// </summary>
    public static class HubDataSourceInstanceRegistry
    {
        private static readonly Dictionary<string, HubInstance> hubInstances = new Dictionary<string, HubInstance>();

        public static HubInstance Get(Guid dataSourceID)
        {
            return Get(dataSourceID.ToString());
        }

        public static HubInstance Get(string dataSourceID)
        {
            if (!hubInstances.ContainsKey(dataSourceID))
            {
                // A plain Exception is thrown rather than returning null, so Get must follow a
                // successful Has.
                throw new Exception("Instance not found; use Has() before calling.");
            }

            return hubInstances[dataSourceID];
        }

        public static bool Has(Guid dataSourceID)
        {
            return Has(dataSourceID.ToString());
        }

        public static bool Has(string dataSourceID)
        {
            return hubInstances.ContainsKey(dataSourceID);
        }

        public static void Remove(Guid dataSourceID)
        {
            Remove(dataSourceID.ToString());
        }

        public static void Remove(string dataSourceID)
        {
            // Removing an ID that is not present does nothing and does not throw.
            hubInstances.Remove(dataSourceID);
        }

        public static void Set(Guid dataSourceID, HubInstance instance)
        {
            Set(dataSourceID.ToString(), instance);
        }

        public static void Set(string dataSourceID, HubInstance instance)
        {
            // The indexer overwrites any instance already stored for the same ID.
            hubInstances[dataSourceID] = instance;
        }
    }
}
