/*
 * Keeps two in-memory maps of credential overrides, keyed by entry ID: one for local overrides and
 * one for user overrides. AddConnectionOverride changes one map and then saves that whole map
 * again, either to the option extension or to the data source. Lookups prefer the user map unless
 * the mode is Installed. The saver-string properties turn a map into a serialized array and back,
 * and setting one replaces the whole map. GetOverrideMode caches its answer on the entry, and
 * AddConnectionOverride clears that cache after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Overrides of entries' credentials: the user's (kept in the data source with the user account, see
    /// <see cref="ConnectionUserOverridesSaverString"/>) and this installation's (kept in the option extension, see
    /// <see cref="ConnectionLocalOverridesSaverString"/>). A user override wins over a local one.
    /// </summary>
    public static class ConnectionOverrideManager
    {
        /// <summary>
        /// One lock covers both maps. It is taken for every read or change of their contents in
        /// this class.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// Each value's ConnectionID equals its key, because AddConnectionOverride sets it on the
        /// stored clone and Load keys each item by it.
        /// </summary>
        private static Dictionary<Guid, BaseConnectionOverride> localOverrides = new Dictionary<Guid, BaseConnectionOverride>();
        private static Dictionary<Guid, BaseConnectionOverride> userOverrides = new Dictionary<Guid, BaseConnectionOverride>();

        /// <summary>Local overrides can always be kept (in the option extension of this installation).</summary>
        public static bool ConnectionLocalOverrideEnabled => true;

        /// <summary>User overrides need a data source with users (they are saved with the user account).</summary>
        public static bool ConnectionUserOverrideEnabled
        {
            get
            {
                var dataSource = Kernel.DataSourceService.DataSource;
                return dataSource != null && dataSource.Security != null && dataSource.IsSecuritySupported;
            }
        }

        /// <summary>
        /// Setting this replaces the whole local map with what Load parses, and an empty or blank
        /// string gives an empty map.
        /// </summary>
        public static string ConnectionLocalOverridesSaverString
        {
            get => Save(localOverrides);
            set => localOverrides = Load(value);
        }

        public static string ConnectionUserOverridesSaverString
        {
            get => Save(userOverrides);
            set => userOverrides = Load(value);
        }

        /// <summary>Sets (or, with null, removes) an override of the entry; Installed keeps it locally, other modes for the user.</summary>
        public static void AddConnectionOverride(Connection connection, BaseConnectionOverride connectionOverride, OverrideMode overrideMode)
        {
            if (connection == null)
            {
                return;
            }

            // The override falls back to local storage whenever the data source cannot hold user
            // overrides. For example, mode User on a data source without security is still saved
            // locally.
            bool local = overrideMode == OverrideMode.Installed || !ConnectionUserOverrideEnabled;
            Dictionary<Guid, BaseConnectionOverride> store = local ? localOverrides : userOverrides;
            lock (sync)
            {
                if (connectionOverride == null)
                {
                    store.Remove(connection.ID);
                }
                else
                {
                    // The Clone() result is stored, not the caller's object. Its ConnectionID is
                    // set to the entry's ID so the key and the value still agree after a Save and
                    // Load round trip.
                    BaseConnectionOverride copy = connectionOverride.Clone();
                    copy.ConnectionID = connection.ID;
                    store[connection.ID] = copy;
                }
            }

            // This clears the flags GetOverrideMode cached on the entry, which would otherwise
            // still describe the state before this change.
            connection.ResetOverrideMode();
            if (local)
            {
                // The whole local map is serialized and saved after every change, not only the
                // override that changed.
                OptionManager.OptionExtension.ConnectionLocalOverrides = ConnectionLocalOverridesSaverString;
                OptionManager.SaveOptionExtension();
            }
            else
            {
                // When there is no data source, the in-memory change stays and nothing is saved.
                Kernel.DataSourceService.DataSource?.SaveConnectionOverrides(ConnectionUserOverridesSaverString);
            }
        }

        public static void ApplyOverride(Connection connection, OverrideMode mode, bool applyCredentials = true)
        {
            GetConnectionOverride(connection, mode)?.Apply(connection, applyCredentials);
        }

        public static BaseConnectionOverride GetConnectionOverride(Connection connection, OverrideMode mode)
        {
            if (connection == null || mode == OverrideMode.None)
            {
                return null;
            }

            lock (sync)
            {
                // Installed skips user overrides, while any other mode except None prefers the
                // user one. For an entry with both, Installed returns the local override and Both
                // returns the user one.
                if (mode != OverrideMode.Installed && userOverrides.TryGetValue(connection.ID, out BaseConnectionOverride user))
                {
                    return user;
                }

                return localOverrides.TryGetValue(connection.ID, out BaseConnectionOverride local) ? local : null;
            }
        }

        public static ConnectionSettingOverrideMode GetOverrideMode(Connection connection)
        {
            if (connection == null)
            {
                return ConnectionSettingOverrideMode.None;
            }

            // A cached value is returned as long as the entry holds one; AddConnectionOverride
            // clears it through ResetOverrideMode.
            if (connection.CachedOverrideMode is ConnectionSettingOverrideMode cached)
            {
                return cached;
            }

            // The flags combine, so an entry found in both maps gets Local | User.
            var mode = ConnectionSettingOverrideMode.None;
            lock (sync)
            {
                if (localOverrides.ContainsKey(connection.ID))
                {
                    mode |= ConnectionSettingOverrideMode.Local;
                }

                if (userOverrides.ContainsKey(connection.ID))
                {
                    mode |= ConnectionSettingOverrideMode.User;
                }
            }

            connection.CachedOverrideMode = mode;
            return mode;
        }

        public static bool HasCredentialsOverride(Connection connection, OverrideMode mode = OverrideMode.Both)
        {
            return GetConnectionOverride(connection, mode)?.HasCredentials ?? false;
        }

        public static bool HasOverride(Connection connection, OverrideMode mode = OverrideMode.Both)
        {
            return GetConnectionOverride(connection, mode) != null;
        }

        private static string Save(Dictionary<Guid, BaseConnectionOverride> store)
        {
            BaseConnectionOverride[] overrides;
            lock (sync)
            {
                // The values are copied under the lock so that serialization runs outside it.
                overrides = store.Values.ToArray();
            }

            // No overrides gives an empty string, which Load reads back as an empty map.
            return overrides.Length == 0 ? string.Empty : SerializationManager.SaveObjectToString(overrides);
        }

        private static Dictionary<Guid, BaseConnectionOverride> Load(string content)
        {
            var store = new Dictionary<Guid, BaseConnectionOverride>();
            if (string.IsNullOrWhiteSpace(content))
            {
                return store;
            }

            BaseConnectionOverride[] overrides = SerializationManager.LoadObjectFromString<BaseConnectionOverride[]>(content, true);
            // A null deserialization result is treated as no overrides.
            foreach (BaseConnectionOverride connectionOverride in overrides ?? new BaseConnectionOverride[0])
            {
                // Null items and items with an empty ConnectionID are dropped. When two items
                // share an ID, the later one wins.
                if (connectionOverride != null && connectionOverride.ConnectionID != Guid.Empty)
                {
                    store[connectionOverride.ConnectionID] = connectionOverride;
                }
            }

            return store;
        }
    }
}
