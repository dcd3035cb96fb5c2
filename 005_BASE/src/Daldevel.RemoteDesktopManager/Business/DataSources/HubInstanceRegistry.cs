using System;
using System.Collections.Generic;
using Daldevel.Hub.Clients;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// Provides a shared registry for Hub instances created from host + username pairs so multiple
    /// data sources can reuse the same authenticated Hub instance.
    /// </summary>
    public static class HubInstanceRegistry
    {
        private static readonly Dictionary<string, HubInstance> hubInstances = new Dictionary<string, HubInstance>();

        public static HubInstance Get(string host, string email)
        {
            string key = GetKey(host, email);

            if (!hubInstances.ContainsKey(key))
            {
                // A plain Exception is thrown; Has must succeed before Get is called.
                throw new Exception("Instance not found; use Has() before calling.");
            }

            return hubInstances[key];
        }

        public static bool Has(string host, string email)
        {
            string key = GetKey(host, email);

            return hubInstances.ContainsKey(key);
        }

        public static void Remove(string host, string email)
        {
            string key = GetKey(host, email);

            // Removing a pair that was never set is a no-op.
            hubInstances.Remove(key);
        }

        public static void Set(string host, string email, HubInstance instance)
        {
            string key = GetKey(host, email);
            // Overwrites any instance already stored for this pair.
            hubInstances[key] = instance;
        }

        private static string GetKey(string host, string email)
        {
            return $"{host}|{email}";
        }
    }
}
