/*
 * Acts as a static facade over the application's in-memory connection list: it creates connection
 * objects from type descriptors, templates or defaults, and it clones, closes and deletes them. It
 * also searches them by ID, group or content kind, and pulls host, credential and
 * connection-string data out of them. Lookups read shared static state such as ConnectionsCache,
 * the connections collection and the groupsDictionary reference cache, then fall back to the
 * private data source and to auto-open linked connections. Creation goes through
 * CreateConnectionInstance, which prefers a default type template and otherwise builds a bare
 * instance. The Extract methods share one pattern: when applyCredentials is set they first run
 * ExtractData, return null if it yields nothing, then delegate to ConnectionTypeManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Helpers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Resources;
using Daldevel.Utils;
using global::RemoteDesktopManager.AddOn;
using Newtonsoft.Json;
using Task = System.Threading.Tasks.Task;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class ConnectionManager
    {
        /// <summary>
        /// Gives false for null or for an empty array, since Any on no elements is false; otherwise
        /// true as soon as one element passes EmbeddedViewService.CanUnhideConnection.
        /// </summary>
        public static bool CanUnhideConnection(Connection[] currentConnections)
        {
            if (currentConnections == null)
            {
                return false;
            }
            return currentConnections.Any(EmbeddedViewService.CanUnhideConnection);
        }


        public static Connection CloneConnection(Connection connection, bool cloneSubConnections)
        {
            if (connection == null)
            {
                return null;
            }

            // Clone is called with false as its first argument and the caller's choice for
            // sub-connections.
            var output = connection.Clone(false, cloneSubConnections);
            // Password history is cleared only on the object returned by Clone, not on the
            // connection passed in.
            output.ClearPasswordHistory();

            return output;
        }

        public static void CloseConnection(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            // Closing goes through OpenedConnectionManager by ID alone; the connection object
            // itself is not modified here.
            OpenedConnectionManager.Close(connection.ID);
        }

        public static Connection[] ConnectionsNoMultiGroup()
        {
            var search = new List<Connection>();
            // Keeps entries with no group, or whose Group starts with GroupMain as a whole
            // segment; appending ";" to both sides makes the test respect boundaries. Group "A;B"
            // with GroupMain "A" gives "A;B;" starting with "A;", so it is kept. Group "AB" with
            // GroupMain "A" compares "AB;" to "A;" and fails. Group "X;A" with GroupMain "A" is
            // also dropped.
            search.AddRange(Connections.Where(c => String.IsNullOrEmpty(c.Group) || (c.Group + ";").StartsWith(c.GroupMain + ";")));

            return search.ToArray();
        }

        /// <summary>
        /// Searches three registries in turn (connection types, group types, credential resolver
        /// types), comparing names case-insensitively in the current culture. The first match wins,
        /// so a name present in two registries resolves to the earlier one; no match gives null.
        /// </summary>
        public static Connection CreateConnectionByTypeName(string connectionTypeName, string subType)
        {
            foreach (ConnectionTypeDescriptor d in ConnectionTypeManager.Descriptors)
            {
                if (String.Equals(d.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Built with default settings, so a default type template is used when one
                    // exists; the subtype is then set on whichever instance came back.
                    Connection c = CreateConnectionInstance(d.ConnectionType, true);
                    c.ConnectionSubType = subType;

                    return c;
                }
            }

            foreach (GroupConnectionTypeDescriptor d in GroupConnectionTypeManager.Descriptors)
            {
                if (String.Equals(d.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Every group descriptor produces a MultiGroup connection; the specific kind
                    // is recorded in GroupDetails.GroupType.
                    Connection c = CreateConnectionInstance(ConnectionType.MultiGroup, true);

                    c.GroupDetails.GroupType = d.ConnectionType;

                    return c;
                }
            }
            foreach (CredentialResolverConnectionTypeDescriptor d in CredentialTypeManager.Descriptors)
            {
                if (String.Equals(d.Name, connectionTypeName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Every credential descriptor produces a MetaCredentials connection whose
                    // Credentials.CredentialType carries the descriptor's type.
                    Connection c = CreateConnectionInstance(ConnectionType.MetaCredentials, true);

                    c.Credentials.CredentialType = d.ConnectionType;

                    return c;
                }
            }
            return null;
        }

        //Warning do not use private info from this connection.
        public static Connection CreateConnectionDynamicInstance(ConnectionType connectionType = ConnectionType.Custom, bool useDefaultSettings = false)
        {
            // Uses the same creation path as CreateConnectionInstance, then overwrites the
            // security settings: check-out is always required, the check-out comment mode is
            // automatic and offline use is always allowed. These values replace whatever a default
            // template had set.
            Connection c = CreateConnectionInstance(connectionType, useDefaultSettings);

            c.Security.CheckOutMode = CheckOutMode.Always;
            c.Security.CheckOutCommentMode = CheckOutCommentMode.Auto;
            c.Security.AllowOffline = AllowOffline.Always;

            return c;
        }

        public static Connection CreateConnectionInstance(ConnectionType connectionType = ConnectionType.Custom, bool useDefaultSettings = false)
        {
            // With useDefaultSettings the type's default template wins; a null from
            // TemplateManager falls through to a fresh instance.
            if (useDefaultSettings)
            {
                Connection c = TemplateManager.CreateDefaultTypeTemplate(connectionType);
                if (c != null)
                {
                    return c;
                }
            }

            Connection cc = new Connection
            {
                ConnectionType = connectionType
            };

            // SetDefaultOptions runs only on a freshly built instance, never on one returned from
            // a template.
            SetDefaultOptions(cc, connectionType);

            return cc;
        }

        public static Connection CreateDataEntryConnection(IConnectionSource source)
        {
            if (source == null)
            {
                return null;
            }
            // Only source.CurrentGroup is used; the empty templateId makes CreateNewConnection use
            // the DataEntry type's defaults rather than a named template.
            return CreateNewConnection(source.CurrentGroup, string.Empty, ConnectionType.DataEntry);
        }

        public static Connection CreateGroupConnection(string currentGroup)
        {
            // Created without default settings, so no type template is applied to group
            // connections.
            Connection c = CreateConnectionInstance(ConnectionType.MultiGroup);
            c.Group = currentGroup;

            if (string.IsNullOrEmpty(c.Group))
            {
                c.Group = currentGroup;
            }
            return c;
        }

        // Never use private information from this connection for saving type.        
        public static Connection CreateNewConnection(string currentGroup, string templateId, ConnectionType connectionType)
        {
            // Creation is refused while the manager is not ready, unless the application is
            // offline; offline creation proceeds even when IsReady is false.
            if (!IsReady && !OfflineManager.IsOffline)
            {
                return null;
            }

            Connection ci = null;

            // templateId selects the source. An empty string means defaults for connectionType, a
            // non-empty id means that template, and null means defaults only when no templates are
            // configured in options.
            if (templateId == string.Empty)
            {
                ci = CreateConnectionInstance(connectionType, true);
            }
            else if (templateId != null)
            {
                ci = TemplateManager.CreateFromTemplate(templateId);
            }
            else if (OptionManager.Options.Templates.Count == 0)
            {
                ci = CreateConnectionInstance(connectionType, true);
            }

            // Any null so far falls back to TemplateManager.SelectTemplate: an id unknown to
            // TemplateManager, or a null id while templates are configured. A null from
            // SelectTemplate aborts the whole creation with null.
            if (ci == null)
            {
                ci = TemplateManager.SelectTemplate();
                if (ci == null)
                {
                    return null;
                }
            }

            // A group already set by the template is kept; currentGroup only fills an empty one.
            if (string.IsNullOrEmpty(ci.Group))
            {
                ci.Group = currentGroup;
            }

            // Initialization runs on every path, including instances built from defaults rather
            // than from a template.
            TemplateManager.InitializeTemplateInstance(ci);

            return ci;
        }

        public static Connection CreateNewDataEntryConnection(string currentGroup)
        {
            return CreateNewConnection(currentGroup, string.Empty, ConnectionType.DataEntry);
        }

        /// <summary>
        /// Builds a change fingerprint by appending, for each connection in order, its
        /// UpdateDateTime, else its CreationDateTime, else its ID, with no separator. With two
        /// connections, one updated and one with neither date, the result is the update date's text
        /// followed by the GUID's text. A null or empty array gives an empty string.
        /// </summary>
        public static string CreateStamp(Connection[] connectionToStamps)
        {
            if (ArrayUtils.IsNullOrEmpty(connectionToStamps))
            {
                return string.Empty;
            }

            // The dates are appended through their default ToString, so the text follows the
            // current culture's date format.
            StringBuilder sb = new StringBuilder();
            foreach (Connection c in connectionToStamps)
            {
                if (!c.UpdateDateTime.HasValue)
                {
                    if (!c.CreationDateTime.HasValue)
                    {
                        sb.Append(c.ID);
                    }
                    else
                    {
                        sb.Append(c.CreationDateTime);
                    }
                }
                else
                {
                    sb.Append(c.UpdateDateTime);
                }
            }

            return sb.ToString();
        }

        public static Connection CreateVirtualGroupConnection(string currentGroup)
        {
            Connection connection = CreateGroupConnection(currentGroup);
            if (connection == null)
            {
                return null;
            }

            // The name is derived from the group path by FileManager.GetFileName, while Group
            // keeps the full path.
            connection.Name = FileManager.GetFileName(currentGroup);
            connection.Group = currentGroup;

            connection.GroupDetails.IsVirtual = true;

            return connection;
        }

        public static bool DeleteConnection(BaseConnectionDataSource connectionDataSource, Connection connection, ConnectionDataSourceDestination destination = ConnectionDataSourceDestination.LocalCurrentDataSource)
        {
            if (connection == null)
            {
                return false;
            }

            // verify the destination needed for the connection
            switch (destination)
            {
                // default destination : use the private data source when it is the current one
                case ConnectionDataSourceDestination.LocalCurrentDataSource:
                    // For the default destination, the caller's data source is replaced by the
                    // private one only when the private source is current. The other destination
                    // values shown leave the argument untouched.
                    if (PrivateConnectionManager.IsCurrent)
                    {
                        connectionDataSource = PrivateConnectionManager.PrivateDataSource;
                    }
                    break;
                // Force to local private
                case ConnectionDataSourceDestination.LocalPrivateDataSource:
                    connectionDataSource = PrivateConnectionManager.PrivateDataSource;
                    break;
            }

            // Handle the data source in offline mode
            if (OfflineManager.IsOffline)
            {
                // Offline deletion requires offline editing to be allowed; otherwise nothing is
                // changed and false is returned.
                if (!OfflineManager.AllowOfflineEdit)
                {
                    return false;
                }

                // Offline, the connection is not deleted from the source. It is stamped with the
                // user, the time and OfflineAction.Deleted, then handed to
                // OfflineManager.SyncWithOffline so the deletion is carried as an offline change.
                connection.UpdatedBy = SecurityManager.CurrentWindowsUserName;
                connection.UpdateDateTime = DateTime.Now;
                connection.OfflineAction = OfflineAction.Deleted;
                OfflineManager.SyncWithOffline(connection, connectionDataSource);
                connections.Remove(connection);
                LogManager.LogConnectionDeleted(connection);
                FavoriteManager.RemoveFromFavorite(connection);
                // Disposal comes after every step that takes the connection as an argument, in
                // both the offline and online paths.
                connection.Dispose();

                // When the private source is not current, the shared source's connections are
                // reloaded from offline storage before offline changes are merged and the view is
                // refreshed.
                if (!PrivateConnectionManager.IsCurrent)
                {
                    LoadConnectionsFromOffline(connectionDataSource);
                }

                OfflineManager.MergeOfflineChanges();
                UIService.FrmMain.LoadAllConnectionView(true);
                // Callers get false from this path even though the entry has been removed from the
                // in-memory list and marked deleted.
                return false;
            }

            if (!IsReady)
            {
                return false;
            }

            // Online, the entry leaves the in-memory list and its states are removed before the
            // data source delete runs. If that delete then returns false, the method returns false
            // with those steps already done.
            connections.Remove(connection);

            // Connection states are removed only for non-private connections.
            if (!connection.IsPrivate)
            {
                DataSourceManager.DataSource.State.DeleteAllStatesFromConnection(connection.ID);
            }

            if (!connectionDataSource.DeleteConnection(connection))
            {
                return false;
            }

            FavoriteManager.RemoveFromFavorite(connection);

            LogManager.LogConnectionDeleted(connection);
            connection.Dispose();

            // During a batch on the data source, SetCounts is skipped.
            if (!connectionDataSource.IsInBatch)
            {
                SetCounts();
            }

            // The backup receives the root connection first, then all remaining connections,
            // together with EntryCount.
            List<Connection> backup = new List<Connection>();
            backup.Add(RootConnectionManager.RootConnection);
            backup.AddRange(Connections);

            BackupManager.Backup(DataSource, backup.ToArray(), EntryCount);

            return true;
        }


        public static bool DeleteConnectionShortcut(BaseConnectionDataSource connectionDataSource, Connection connection)
        {
            // When not ready, deletion is tolerated only in offline mode with offline editing
            // allowed.
            if (!IsReady)
            {
                if (!OfflineManager.IsOffline || !OfflineManager.AllowOfflineEdit)
                {
                    return false;
                }
            }

            connections.Remove(connection);

            LogManager.LogConnectionShortcutDeleted(connection);
            // The connection's multi-group entries under its GroupMain are removed first. The
            // connection is then persisted through SaveConnection rather than deleted from the
            // data source.
            GroupConnectionTypeManager.DeleteMultiGroups(connection, connection.GroupMain);

            SaveConnection(connectionDataSource, connection);

            // Disposal follows the save, because SaveConnection still receives this object.
            connection.Dispose();


            return true;
        }

        public static void ClearConnections(bool dispose = true)
        {
            // The stopwatch label gains " - dispose" when disposing, so the two modes are timed
            // separately.
            using (DebugStopwatchManager.Create($"ClearConnections{(dispose ? " - dispose" : string.Empty)}"))
            {
                if (dispose)
                {
                    // Each connection is disposed before the list is cleared, so disposal still
                    // sees every entry.
                    connections.List.ForEach(c =>
                    {
                        // Do not call CloseConnection because it need performance
                        c.Dispose();
                    });
                }

                connections.Clear();
                ClearGroupCache();
            }
        }

        public static string[] DistinctGroupList(Connection[] items)
        {
            if (ArrayUtils.IsNullOrEmpty(items))
            {
                return new string[0];
            }

            // Null entries are skipped, and GroupMain values are deduplicated with default string
            // equality, which is case-sensitive. A null GroupMain can therefore appear once in the
            // result.
            return items.Where(c => c != null).Select(c => c.GroupMain).Distinct().ToArray();
        }

        /// <summary>
        /// For each connection, follows a chain: opened watcher, then an embedded connection
        /// result, then an embedded view implementing IJumpView, then an open jump channel. Any
        /// missing link skips that connection silently; the rest receive a JumpChatControl message
        /// with fixed text.
        /// </summary>
        public static void ExecuteChannelTest(Connection[] list)
        {
            list.ForEach(c =>
            {
                
                // Retrieve connection
                ConnectionWatcher cw = OpenedConnectionManager.Find(c.ID);
                if (cw == null || cw.ConnectionResult == null)
                {
                    return;
                }

                // Validate the connection type
                EmbeddedConnectionResult ecr = cw.ConnectionResult as EmbeddedConnectionResult;
                if (ecr == null)
                {
                    return;
                }

                // Get the embedded view
                IJumpView ijv = EmbeddedViewService.GetEmbeddedView(ecr) as IJumpView;
                if (ijv == null)
                {
                    return;
                }

                // Confirm that we have a valid jump
                if (JumpManager.IsChannelOpened(ijv.JumpClient) == false)
                {
                    return;
                }

                // Send the message
                JumpMessage jumpMessage = new JumpMessage
                {
                    Type = JumpMessageType.JumpChatControl,
                    Message = "Hello World!"
                };

                ijv.SendMessage(jumpMessage);
            });
        }

        /// <summary>
        /// A linear scan of top-level Connections only. Children, private connections and auto-open
        /// linked connections are not considered, unlike in FindConnection.
        /// </summary>
        public static bool Exists(Guid id)
        {
            if (ArrayUtils.IsNullOrEmpty(Connections))
            {
                return false;
            }

            foreach (Connection connection in Connections)
            {
                if (connection.ID == id)
                {
                    return true;
                }
            }
            return false;
        }

        public static string ExtractConnectionString(Connection connection, bool applyCredentials)
        {
            var str = ExtractDataConnectionString(connection, applyCredentials);
            // Null when extraction yields nothing, for example for a null connection or when
            // ExtractData returns null.
            return str?.ConnectionString;
        }

        /// <summary>
        /// Unlike the other extractors, a null connection yields an empty CredentialInfo instead of
        /// null.
        /// </summary>
        public static CredentialInfo ExtractCredentials(Connection connection, bool applyCredentials, bool resolve)
        {
            if (connection == null)
            {
                return new CredentialInfo();
            }

            // When password variables are allowed, the flag is cleared on the object returned by
            // Clone(true, true) rather than on the argument. Later steps then work on that clone.
            if (connection.AllowPasswordVariable)
            {
                connection = connection.Clone(true, true);
                connection.AllowPasswordVariable = false;
            }

            if (applyCredentials)
            {
                // ExtractData with false and true as its flags, the same call used by most
                // extractors here; a null result aborts with an empty CredentialInfo.
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return new CredentialInfo();
                }
            }

            // resolve is passed straight through; applyCredentials only decides whether
            // ExtractData runs first.
            return ConnectionTypeManager.GetHostCredentialInfo(connection, resolve);
        }

        public static DataConnectionString ExtractDataConnectionString(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return null;
                }
            }

            // applyCredentials is passed on here as well, after it has already decided whether
            // ExtractData ran.
            return ConnectionTypeManager.GetConnectionString(connection, applyCredentials);
        }

        public static DataPrivateKey ExtractDataPrivateKey(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetPrivateKey(connection, applyCredentials);
        }

        public static string ExtractDomain(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostDomain(connection, applyCredentials);
        }

        public static string ExtractHostName(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return null;
                }
            }

            // Unlike the other extractors, the host value is passed through
            // VariableManager.FormatAddhoc with this connection and 0 before being returned.
            return VariableManager.FormatAddhoc(ConnectionTypeManager.GetHost(connection), false, connection, 0);
        }

        public static string ExtractPassword(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            // Same clone step as in ExtractCredentials, so the AllowPasswordVariable flag is
            // turned off only on the clone.
            if (connection.AllowPasswordVariable)
            {
                connection = connection.Clone(true, true);
                connection.AllowPasswordVariable = false;
            }

            if (applyCredentials)
            {
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostPassword(connection, applyCredentials);            
        }

        public static string ExtractSerial(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // The serial is chosen by SelectSerial from the connection's name and its
            // DataEntry.SoftwareSerials; an empty result is normalised to null.
            string serial = SelectSerial(connection.Name, connection.DataEntry.SoftwareSerials);
            return string.IsNullOrEmpty(serial) ? null : serial;
        }

        public static string ExtractUrl(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }
            if (applyCredentials)
            {
                // ExtractUrl passes false as the third ExtractData argument, where the other
                // extractors pass true, and GetUrl receives no applyCredentials value.
                connection = ExtractData(connection, false, false);
                if (connection == null)
                {
                    return null;
                }
            }
            return ConnectionTypeManager.GetUrl(connection);
        }

        public static string ExtractUserName(Connection connection, bool applyCredentials)
        {
            if (connection == null)
            {
                return null;
            }

            if (applyCredentials)
            {
                connection = ExtractData(connection, false, true);
                if (connection == null)
                {
                    return null;
                }
            }

            return ConnectionTypeManager.GetHostUserName(connection, applyCredentials);
        }

        public static Connection FindConnection(Guid? connectionId)
        {
            // Both overloads funnel into the Guid version; a null Guid? or an unparseable string
            // gives null without searching.
            if (!connectionId.HasValue)
            {
                return null;
            }

            return FindConnection(connectionId.Value);
        }

        public static Connection FindConnection(string connectionId)
        {
            Guid guid;
            if (!Guid.TryParse(connectionId, out guid))
            {
                return null;
            }
            return FindConnection(guid);
        }

        /// <summary>
        /// Search order: top-level ConnectionsCache entries and their direct children, then the
        /// private manager when supported, then auto-open linked connections and their children.
        /// groupMain filters only top-level cache matches and is passed on to the private lookup;
        /// child matches ignore it. Deeper descendants are not searched.
        /// </summary>
        public static Connection FindConnection(Guid connectionId, string groupMain = null)
        {
            try
            {
                foreach (Connection c in ConnectionsCache)
                {
                    if (c != null)
                    {
                        if (c.ID == connectionId)
                        {
                            // groupMain distinguishes entries sharing one ID: with the same ID in
                            // groups "A" and "B", passing "B" skips the "A" entry and keeps
                            // looking.
                            if (groupMain == null || c.GroupMain == groupMain)
                            {
                                return c;
                            }
                        }

                        foreach (Connection ci in c.Children)
                        {
                            if (ci != null && ci.ID == connectionId)
                            {
                                return ci;
                            }
                        }
                    }
                }

                if (PrivateConnectionManager.IsSupported)
                {
                    Connection privateConnection = PrivateConnectionManager.FindConnection(connectionId, groupMain);
                    if (privateConnection != null)
                    {
                        return privateConnection;
                    }
                }

                var autoOpenLinkedConnections = AutoOpenManager.LinkedConnections;
                if(autoOpenLinkedConnections != null)
                {
                    foreach (Connection c in autoOpenLinkedConnections)
                    {
                        if (c != null)
                        {
                            if (c.ID == connectionId)
                            {
                                return c;
                            }

                            foreach (Connection ci in c.Children)
                            {
                                if (ci != null && ci.ID == connectionId)
                                {
                                    return ci;
                                }
                            }
                        }
                    }
                }

                return null;
            }
            catch (NullReferenceException nre)
            {
                // A NullReferenceException during the search is logged at debug level and treated
                // as not found.
                LogManager.LogDebug(nre);
                return null;
            }
        }

        public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
        {
            try
            {
                // For a null name, allowNull gives null. Otherwise one shared virtual group for
                // null is created on first use and then reused.
                if (groupName == null)
                {
                    if (allowNull)
                    {
                        return null;
                    }
                    if (nullGroupConnection == null)
                    {
                        nullGroupConnection = CreateVirtualGroupConnection(null);
                    }

                    return nullGroupConnection;
                }

                // Directly read from the reference if possible
                Connection connection = GetConnectionGroupThreadSafe(groupsDictionary, groupName);
                if (connection != null)
                {
                    return connection;
                }

                // Try to read from the cache, but failure is allowed
                Dictionary<string, Connection> cache;
                try
                {
                    cache = GroupsCached;
                }
                catch (Exception ex)
                {
                    LogManager.LogSilentError(ex);
                    //Return early so the system won't cache the null connection
                    return null;
                }

                // Query the cache option success
                if(cache.ContainsKey(groupName))
                {
                    // ContainsKey is checked first so a missing name leaves connection null
                    // instead of throwing.
                    connection = cache[groupName];
                }

                if (connection != null)
                {
                    //Cache the reference
                    SetConnectionThreadSafe(groupsDictionary, groupName, connection);
                    return connection;
                }

                if (allowNull)
                {
                    return null;
                }

                // With allowNull false and no real group found, a virtual group for the name is
                // returned, so callers always get an object.
                return GetVirtualGroupConnection(groupName);
            }
            catch (NullReferenceException nre)
            {
                LogManager.LogDebug(nre);
                return null;
            }
        }

        public static Connection[] FindConnectionGroups(string groupName)
        {
            try
            {
                // The cache is read once into a local, so the loop works on one array even if
                // ConnectionsCache changes meanwhile.
                Connection[] connections = ConnectionsCache;
                if (ArrayUtils.IsNullOrEmpty(connections))
                {
                    return new Connection[0];
                }

                List<Connection> output = new List<Connection>();
                foreach (Connection c in connections)
                {
                    // Only MultiGroup connections whose GroupMain equals the name exactly are
                    // returned; subgroups are not included.
                    if (c != null && c.ConnectionType == ConnectionType.MultiGroup && c.GroupMain == groupName)
                    {
                        output.Add(c);
                    }
                }

                return output.ToArray();
            }
            catch (NullReferenceException nre)
            {
                LogManager.LogDebug(nre);
                return new Connection[0];
            }
        }

        public static Connection FindConnectionParent(Connection item)
        {
            // Null item or null Parent gives null. Otherwise the parent's ID is looked up through
            // FindConnection first.
            if (item?.Parent == null)
            {
                return null;
            }
            Connection connection = FindConnection(item.Parent.ID);
            if (connection != null)
            {
                return connection;
            }
            // The fallback scans the private or shared cache, depending on item.IsPrivate. It
            // returns the first connection that lists item among its direct children, and only
            // connections with children are examined.
            Connection[] connections = item.IsPrivate ? PrivateConnectionManager.ConnectionsCache : ConnectionsCache;
            if (connections == null)
            {
                return null;
            }
            foreach (Connection c in connections.Where(c => c != null && c.Children.Length > 0).ToArray())
            {
                foreach (Connection ci in c.Children)
                {
                    if (ci != null && ci.ID == item.ID)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public static Connection[] FindConnections(ConnectionContent connectionContent)
        {
            // Each content kind maps to a property; SyncTypes and both template kinds come from
            // other managers and are copied to arrays. An unlisted value gives an empty array.
            switch (connectionContent)
            {
                case ConnectionContent.ApplicationTools:
                    return ApplicationTools;
                case ConnectionContent.Computers:
                    return Computers;
                case ConnectionContent.Connections:
                    return Connections;
                case ConnectionContent.ConnectionStrings:
                    return ConnectionStrings;
                case ConnectionContent.Contacts:
                    return Contacts;
                case ConnectionContent.Credentials:
                    return Credentials;
                case ConnectionContent.CredentialsAndCredentialDataEntries:
                    return CredentialsAndCredentialDataEntries;
                case ConnectionContent.DataEntries:
                    return DataEntries;
                case ConnectionContent.Documents:
                    return Documents;
                case ConnectionContent.Groups:
                    return Groups;
                case ConnectionContent.MacroOrScriptOnly:
                    return MacroOrScriptOnly;
                case ConnectionContent.Macros:
                    return Macros;
                case ConnectionContent.Phonebooks:
                    return Phonebooks;
                case ConnectionContent.Sessions:
                    return Sessions;
                case ConnectionContent.SessionTools:
                    return SessionTools;
                case ConnectionContent.SyncTypes:
                    return SyncTypeManager.SyncConnections.ToArray();
                case ConnectionContent.TemplatesLocal:
                    return TemplateManager.LocalTemplates.ToArray();
                case ConnectionContent.TemplatesShared:
                    return TemplateManager.SharedTemplates.ToArray();
                case ConnectionContent.VPNs:
                    return VPNs;
                default:
                    return new Connection[0];
            }
        }

        // Use this function with caution because it can be slow. 
        public static Connection[] FindConnectionsInGroup(string groupName)
        {
            Connection[] c = ConnectionsCache;
            if (ArrayUtils.IsNullOrEmpty(c))
            {
                return new Connection[0];
            }
            if (string.IsNullOrEmpty(groupName))
            {
                // A null or empty group name returns the whole cache array, including entries with
                // no group.
                return c;
            }
            // Prefix matching uses a backslash separator: "A" matches GroupMain "A" and "A\B" but
            // not "AB". Entries with a null GroupMain are excluded.
            return c.Where(x => x.GroupMain != null && (x.GroupMain == groupName || x.GroupMain.StartsWith(groupName + "\\"))).ToArray();
        }

    }
}
