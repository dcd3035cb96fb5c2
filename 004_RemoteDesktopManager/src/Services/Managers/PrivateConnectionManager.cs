/*
 * Keeps an in-memory list of the connections held in the current data source's private vault. The
 * list is loaded lazily by Refresh and emptied by Reset whenever the data source changes. Each
 * data source ID gets its own private-vault data source, created on first use and kept in a table.
 * Refresh logs in to that source, marks every fetched connection and child as private, and
 * recounts entries by type. Several lookups read ConnectionsCache directly, so they see whatever
 * the last Refresh left. Raw vault content goes through the security layer, and OfflineManager
 * keeps a copy tagged with a cache ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class PrivateConnectionManager
	{
		public const string GroupPrefix = @"(PrivateVault)\";
		/// <summary>
		/// Shared list behind every accessor; cleared by Refresh and Reset, and walked by SetCounts
		/// through its List property.
		/// </summary>
		private static readonly ConnectionManager.InternalConnectionList connections = new ConnectionManager.InternalConnectionList();
		/// <summary>
		/// Private-vault data sources keyed by DataSourceManager.DataSourceID; entries are added
		/// lazily by PrivateDataSource and only removed all at once by ClearDataSources.
		/// </summary>
		private static readonly Hashtable dataSources = new Hashtable();
		/// <summary>
		/// Built on the first read of RepositoryImage and reused after that.
		/// </summary>
		private static Image repositoryImage = null;

		/// <summary>
		/// Subscribes once, when the class is first touched. A data-source switch then resets the
		/// list, and an offline save pulls the vault content into the offline copy.
		/// </summary>
		static PrivateConnectionManager()
		{
			DataSourceManager.DataSourceChanged += ConnectionManager_DataSourceChanged;
			OfflineManager.Saving += OfflineManager_Saving;
		}
		
		/// <summary>
		/// Returns an empty array when the vault is unsupported and triggers a load on first
		/// access. It sorts the shared list in place on every read before returning its array.
		/// </summary>
		public static Connection[] Connections
		{
			get
			{
				if (!IsSupported)
				{
					return new Connection[0];
				}

				if (!IsLoaded)
				{
					Refresh();
				}
				connections.Sort(false);
				return connections.ToArray();
			}
		}
		/// <summary>
		/// Skips the support check, the load and the sort that Connections does, so before a
		/// Refresh it returns whatever the list currently holds.
		/// </summary>
		public static Connection[] ConnectionsCache => connections.ToArray();

		/// <summary>
		/// A connection in more than one group is expanded by
		/// ConnectionManager.GetProcessedMultiGroups into the entries it returns. Single-group or
		/// ungrouped connections pass through as they are, so the result can be longer than
		/// Connections.
		/// </summary>
		public static Connection[] ConnectionsWithMultiGroups
		{
			get
			{
				var result = new List<Connection>();

				foreach (var el in Connections)
				{
					if (el.Groups.Length <= 1)
					{
						result.Add(el);
					}
					else
					{
						Connection[] multiGroupConnections = ConnectionManager.GetProcessedMultiGroups(new[] { el });
						result.AddRange(multiGroupConnections);
					}
				}

				return result.ToArray();
			}
		}

		/// <summary>
		/// Flattens one level: cached top-level connections come first, followed by the direct
		/// children of each one that has any. Grandchildren are not added, and nothing is loaded
		/// here.
		/// </summary>
		public static Connection[] ConnectionWithSubConnections
		{
			get
			{
				var list = new List<Connection>();
				var connectionsList = ConnectionsCache;
				list.AddRange(connectionsList);

				foreach (var connection in connectionsList.Where(connection => connection.Children.Length > 0))
				{
					list.AddRange(connection.Children);
				}
				return list.ToArray();
			}
		}

		public static int ContactCount { get; private set; }
		public static int CredentialCount { get; private set; }

		public static Connection[] CredentialsAndCredentialDataEntries
		{
			get
			{
				if (!IsSupported)
				{
					return new Connection[0];
				}
				// Keeps credential entries plus session script tools whose data entry has a
				// username/password type, taken from top-level entries and their direct children.
				return ConnectionWithSubConnections.Where(connection => (connection.ConnectionType == ConnectionType.Credential || (connection.ConnectionType == ConnectionType.SessionScriptTool && connection.DataEntry.HasType(DataEntryConnectionType.UsernamePassword)))).ToArray();
			}
		}

		public static int DataEntryCount { get; private set; }
		public static int DocumentCount { get; private set; }

		public static int EntryCount
		{
			// Sums the counters set by SetCounts. Group and script-tool counts are not included,
			// and VPN and synchronizer entries are already inside SessionCount.
			get { return SessionCount + DataEntryCount + CredentialCount + SubConnectionCount + DocumentCount + ContactCount; }
		}

		public static int GroupCount { get; private set; }

		public static bool IsCurrent
		{
			get
			{
				// True only when settings exist, the private vault is not disabled and the UI is
				// in the private view.
				if (DataSourceManager.DataSourceSettings == null || DataSourceManager.DataSourceSettings.DisablePrivateVault)
				{
					return false;
				}
				return UIService.ViewMode == ViewMode.Private;
			}
		}
		
		public static bool IsLoaded { get; private set; }

		public static bool IsReadOnly
		{
			get
			{
				// With no private data source there is nothing to write to, so it reports
				// read-only.
				if (PrivateDataSource == null)
				{
					return true;
				}

				return PrivateDataSource.IsReadOnly;
			}
		}

		public static bool IsReady
		{
			get
			{
				if (PrivateDataSource == null)
				{
					return false;
				}

				if (!ConnectionManager.IsReady)
				{
					return false;
				}

				// For an online-drive private vault, readiness follows the login state of the main
				// data source when that is an RDMO source, and otherwise the private source's own
				// login state. Any other private source is ready once it exists and
				// ConnectionManager is ready.
				if (PrivateDataSource is DaldevelOnlineDriveConnectionDataSource daldevelOnlineDriveConnectionDataSource)
				{
					if (DataSourceManager.DataSource is RDMOConnectionDataSource)
					{
						return DataSourceManager.DataSource.IsLogged;
					}
					
					return daldevelOnlineDriveConnectionDataSource.IsLogged;
				}

				return true;
			}
		}

		public static bool IsSupported
		{
			get
			{
				if (DataSourceManager.DataSource == null)
				{
					return false;
				}

				if (DataSourceManager.DataSourceSettings.DisablePrivateVault)
				{
					return false;
				}
				// Requires a current data source, a private vault not disabled in its settings,
				// and support reported by the data source's security.
				return DataSourceManager.DataSource.Security.IsPrivateVaultSupported;
			}
		}

		public static int ItemCount { get; private set; }
		public static BaseConnectionDataSource PrivateDataSource
		{
			get
			{
				// A null from CreatePrivateVaultDataSource is stored as well, because Hashtable
				// accepts null values. Contains then stays true, and later reads return null
				// without calling the factory again.
				if (!dataSources.Contains(DataSourceManager.DataSourceID))
				{
					dataSources[DataSourceManager.DataSourceID] = DataSourceManager.DataSource.CreatePrivateVaultDataSource();
				}
				return dataSources[DataSourceManager.DataSourceID] as BaseConnectionDataSource;
			}
		}

		public static Image RepositoryImage
		{
			get
			{
				if (repositoryImage == null)
				{
					repositoryImage = (Image)BusinessManager.ImageService.GetRepositoryPrivateVaultImage(16);
				}

				return repositoryImage;
			}
		}
		public static int SessionCount { get; private set; }

		public static int SessionScriptToolCount { get; private set; }

		public static Connection[] SessionTools
		{
			get
			{
				if (!IsSupported)
				{
					return new Connection[0];
				}
				// Unlike CredentialsAndCredentialDataEntries, this reads Connections, so it can
				// trigger a load; it also drops shared templates.
				return Connections.Where(connection => (connection.ConnectionType == ConnectionType.SessionScriptTool && !connection.SharedTemplate)).ToArray();
			}
		}

		public static int SubConnectionCount { get; private set; }

		public static int SynchronizerCount { get; private set; }

		public static int VPNCount { get; private set; }

		public static void ClearDataSources()
		{
			// The next read of PrivateDataSource creates a fresh source for the current ID.
			dataSources.Clear();
		}

		public static Connection[] ConnectionsNoMultiGroup()
		{
			var res = new List<Connection>();
			// Keeps ungrouped connections and those whose main group is the first entry of the
			// semicolon-separated Group. Adding a semicolon to both sides stops prefix matches.
			// For example, Group "A;B" with GroupMain "A" passes because "A;B;" starts with "A;",
			// while Group "AB;C" with GroupMain "A" fails.
			res.AddRange(Connections.Where(c => string.IsNullOrEmpty(c.Group) || (c.Group + ";").StartsWith(c.GroupMain + ";")));
			return res.ToArray();
		}

		public static bool Exists(Guid id)
		{
			if (ArrayUtils.IsNullOrEmpty(Connections))
			{
				return false;
			}

			// Checks only top-level connections; children are not searched, unlike FindConnection.
			foreach (var connection in Connections)
			{
				if (connection.ID == id)
				{
					return true;
				}
			}

			return false;
		}

		public static Connection FindConnection(string connectionId)
		{
			if (!IsSupported) return null;
			// A string that is not in Guid format lands in the catch and gives null instead of an
			// exception.
			try
			{
				return FindConnection(new Guid(connectionId));
			}
			catch
			{
				return null;
			}
		}

		public static Connection FindConnection(Guid connectionId, string groupMain = null)
		{
			if (!IsSupported)
			{
				return null;
			}

			if (!IsLoaded)
			{
				Refresh();
			}

			// Checks each top-level connection and then its direct children, and the first hit in
			// list order wins. groupMain narrows only top-level matches; children match on ID
			// alone.
			foreach (var connection in ConnectionsCache)
			{
				if (connection.ID == connectionId)
				{
					if (groupMain == null || connection.GroupMain == groupMain){
					return connection;
					}
				}

				foreach (var innerConnection in connection.Children)
				{
					if (innerConnection.ID == connectionId)
					{
						return innerConnection;
					}
				}
			}
			return null;
		}

		public static Connection FindConnectionGroup(string groupName, bool allowNull = true)
		{
			if (!IsSupported)
			{
				return null;
			}

			var cache = ConnectionsCache;
			if (ArrayUtils.IsNullOrEmpty(cache))
			{
				return null;
			}

			// Matches group entries by exact GroupMain. If the cache has entries but none match
			// and allowNull is false, a virtual group from ConnectionManager is returned instead
			// of null.
			foreach (var connection in cache)
			{
				if (connection != null && connection.ConnectionType == ConnectionType.ConnectionGroup)
				{
					if (connection.GroupMain == groupName)
					{
						return connection;
					}
				}
			}

			if (allowNull)
			{
				return null;
			}

			return ConnectionManager.CreateVirtualGroupConnection(groupName);
		}

		public static Connection[] FindConnectionGroups(string groupName)
		{
			// Returns null when unsupported but an empty array when the cache is empty, so callers
			// face both.
			if (!IsSupported) return null;

			var cache = ConnectionsCache;
			if (ArrayUtils.IsNullOrEmpty(cache))
			{
				return new Connection[0];
			}

			var result = new List<Connection>();

			foreach (var connection in cache)
			{
				if (connection != null && connection.ConnectionType == ConnectionType.ConnectionGroup)
				{
					if (connection.GroupMain == groupName)
					{
						result.Add(connection);
					}
				}
			}
			return result.ToArray();
		}

		public static PrivateSearchStringResult FindConnectionIDByName(string name, ConnectionType connectionType = ConnectionType.None)
		{
			if (!IsSupported) return null;

			if (!IsLoaded)
			{
				Refresh();
			}

			// Treating null as empty makes every name a begin match, or a full match when the name
			// is also empty.
			if (name == null) name = string.Empty;

			// The type filter applies only to top-level entries; the children of kept entries are
			// compared whatever their own type.
			Connection[] conList = connectionType == ConnectionType.None ? ConnectionsCache : ConnectionsCache.Where(c => c.ConnectionType == connectionType).ToArray(); // verify only in the correct connection type
			var result = new List<(string, PrivateSearchStringResultType)>();
			foreach (var connection in conList)
			{
				// Both sides are lowered with ToLowerInvariant. An equal name is a full match and
				// a name starting with the search text is a begin match; a connection adds at most
				// one result.
				if (connection.Name.ToLowerInvariant() == name.ToLowerInvariant())
				{
					result.Add((connection.ID.ToString(), PrivateSearchStringResultType.fullMatch));
				}
				else if (connection.Name.ToLowerInvariant().StartsWith(name.ToLowerInvariant()))
				{
					result.Add((connection.ID.ToString(), PrivateSearchStringResultType.beginMatch));
				}

				foreach (var innerConnection in connection.Children)
				{
					if (innerConnection.Name.ToLowerInvariant() == name.ToLowerInvariant())
					{
						result.Add((innerConnection.ID.ToString(), PrivateSearchStringResultType.fullMatch));
					}
					else if (innerConnection.Name.ToLowerInvariant().StartsWith(name.ToLowerInvariant()))
					{
						result.Add((innerConnection.ID.ToString(), PrivateSearchStringResultType.beginMatch));
					}
				}
			}
			return new PrivateSearchStringResult(result);
		}

		public static Connection[] FindConnectionsInGroup(string groupName)
		{
			var connections = ConnectionsCache;
			if (ArrayUtils.IsNullOrEmpty(connections))
			{
				return new Connection[0];
			}

			// An empty groupName returns the whole cache.
			if (string.IsNullOrEmpty(groupName))
			{
				return connections;
			}

			// A connection belongs when its main group equals groupName or lies beneath it. The
			// trailing backslash lets "Servers" match "Servers\Web" but not "ServersOld".
			return connections.Where(c => (c.GroupMain != null) && (c.GroupMain == groupName || c.GroupMain.StartsWith(groupName + @"\"))).ToArray();
		}

		public static string GetPrivateConnectionCacheID()
		{
			// Offline, it uses the ID stored with the offline copy; online, it asks the data
			// source's security layer.
			if (OfflineManager.IsOffline)
			{
				return OfflineManager.PrivateConnectionCacheID;
			}
			return DataSourceManager.DataSource.Security.GetPrivateConnectionCacheID();
		}

		public static BaseConnectionDataSource GetPrivateDataSource(string dataSourceID)
		{
			// Only looks up and never creates, unlike PrivateDataSource, so an ID never requested
			// gives null.
			if (!dataSources.Contains(dataSourceID))
			{
				return null;
			}
			return dataSources[dataSourceID] as BaseConnectionDataSource;
		}

		public static bool IsPrivateConnection(Connection connection)
		{
			if (connection == null)
			{
				return false;
			}

			// Matches by ID against top-level cached entries only, so a child connection is not
			// recognised here.
			foreach (var con in ConnectionsCache)
			{
				if (con.ID == connection.ID)
				{
					return true;
				}
			}

			return false;
		}

		public static string LoadConnectionContent(string cacheID, bool nullIfNotChanged = false)
		{
			if (OfflineManager.IsOffline)
			{
				return OfflineManager.PrivateConnections;
			}

			// When synchronize mode is not allowed, content is always fetched from the server and
			// the offline copy is neither read nor updated.
			if (!OfflineManager.AllowOffline(OfflineMode.Synchronize))
			{
				var data = DataSourceManager.DataSource.Security.GetPrivateConnections();
				return data;
			}

			var offlineCacheID = OfflineManager.PrivateConnectionCacheID;
			// Equal cache IDs mean the stored copy is current, so it is returned, or null when the
			// caller only wants changed content.
			if (OfflineManager.CompareCacheID(cacheID, offlineCacheID))
			{
				if (nullIfNotChanged)
				{
					return null;
				}

				return OfflineManager.PrivateConnections;
			}

			var connections = DataSourceManager.DataSource.Security.GetPrivateConnections();
			// Stored under the caller's cacheID, so a later call with the same ID is served from
			// the offline copy.
			OfflineManager.SetPrivateConnections(connections, cacheID);
			return connections;
		}

		public static void Refresh()
		{
			// In this branch IsLoaded is left as it was, while the list is emptied and the counts
			// are zeroed.
			if (!IsSupported || !ConnectionManager.IsReady)
			{
				connections.Clear();
				SetCounts();
				return;
			}

			using (DebugStopwatchManager.Create("PrivateConnectionManager.Refresh"))
			{
				// The finally block sets IsLoaded and recounts on every path, including the early
				// returns. After a failed or empty load, the lazy accessors do not retry until
				// Reset clears IsLoaded or Refresh is called directly.
				try
				{
					if (PrivateDataSource == null || !PrivateDataSource.HasSessionChanged())
					{
						// This return comes before Clear, so an unchanged session keeps the
						// existing list.
						return;
					}
					
					connections.Clear();

					try
					{
						// Login is tried once; if it still fails, the list stays empty.
						if (!PrivateDataSource.IsLogged)
						{
							PrivateDataSource.Login();
							if (!PrivateDataSource.IsLogged)
							{
								return;
							}
						}

						var publicConnections = PrivateDataSource.GetConnections();
						if (ArrayUtils.IsNullOrEmpty(publicConnections))
						{
							return;
						}

						publicConnections = FilterConnections(publicConnections);

						foreach (var connection in publicConnections)
						{
							// Marks top-level entries and their direct children as private so they
							// can be told apart from the public connections.
							connection.IsPrivate = true;
							if (connection.Children != null)
							{
								foreach (var sub in connection.Children)
								{
									sub.IsPrivate = true;
								}
							}
						}

						connections.AddRange(publicConnections);
					}
					catch (Exception ex)
					{
						LogManager.LogDebug(ex, false, true);
						// After a cancelled login, IsLogged is reset so the next Refresh calls
						// Login again.
						if (ex is UserCancelConnectionException)
						{
							PrivateDataSource.IsLogged = false;
						}
					}

					// Also runs after a caught error. Because AddRange is the last step of the try
					// block, the list is then still empty.
					ImageManager.LoadConnectionImagesAddHoc(connections.ToArray());
				}
				finally
				{
					IsLoaded = true;
					SetCounts();
				}
			}
		}

		public static void Reset()
		{
			// Blanks the source's cache ID and clears IsLoaded, so the next Connections or
			// FindConnection call reloads. Reading PrivateDataSource here creates the source for
			// the current ID if none was cached.
			connections.Clear();
			if (PrivateDataSource != null)
			{
				PrivateDataSource.ConnectionCacheID = string.Empty;
			}

			IsLoaded = false;
			SetCounts();
		}

		public static void SaveConnectionContent(string content)
		{
			if (!IsSupported)
			{
				return;
			}

			// Online, it writes to the server first and then updates the offline copy; offline, it
			// only updates the local copy, tagged with the offline cache ID.
			if (!OfflineManager.IsOffline)
			{
				DataSourceManager.DataSource.Security.SavePersonalConnections(content);
			}

			OfflineManager.SetPrivateConnections(content, GetPrivateConnectionCacheID());
		}

		public static string SelectConnectionFromList(List<string> connectionIDs)
		{
			// A null or empty list gives the empty-Guid string, while a null choice from
			// BrowseCredentials gives null.
			if (connectionIDs == null || connectionIDs.Count <= 0)
			{
				return Guid.Empty.ToString();
			}

			var connections = new List<Connection>();
			foreach (string currentConnectionID in connectionIDs)
			{
				// IDs that cannot be resolved add null entries to the array passed to
				// BrowseCredentials.
				connections.Add(FindConnection(currentConnectionID));
			}

			var connection = ActionService.BrowseCredentials(connections.ToArray());
			return connection == null ? null : connection.ID.ToString();
		}

		private static void ConnectionManager_DataSourceChanged(object sender, EventArgs e)
		{
			Reset();
		}

		private static Connection[] FilterConnections(Connection[] list)
		{
			return list;
		}

		private static void OfflineManager_Saving(BaseConnectionDataSource dataSource)
		{
			using (DebugStopwatchManager.Create("PrivateConnectionManager.Saving"))
			{
				if (!IsSupported)
				{
					return;
				}

				if (OfflineManager.IsOffline)
				{
					return;
				}

				// The returned content is discarded. With nullIfNotChanged set and matching cache
				// IDs nothing is fetched; otherwise fresh content is fetched, and in synchronize
				// mode it is stored offline.
				LoadConnectionContent(GetPrivateConnectionCacheID(), true);
			}
		}

		private static void SetCounts()
		{
			// Every counter is zeroed first, so an empty or cleared list reports zero throughout.
			SessionCount = 0;
			GroupCount = 0;
			CredentialCount = 0;
			DataEntryCount = 0;
			DocumentCount = 0;
			ContactCount = 0;
			SessionScriptToolCount = 0;
			SubConnectionCount = 0;
			ItemCount = 0;
			VPNCount = 0;
			SynchronizerCount = 0;

			// Each non-null top-level entry goes to the first matching category, in the order
			// group, credential, data entry, session, script tool, document, contact. For example,
			// an OpenVPN entry with two children that is classed as a session adds 1 to ItemCount,
			// VPNCount and SessionCount, and 2 to SubConnectionCount.
			foreach (var connection in connections.List)
			{
				if (connection != null)
				{
					SubConnectionCount += connection.Children.Length;
					ItemCount++;
					if (ConnectionDefinitionManager.IsGroupType(connection, true))
						GroupCount++;
					else if (ConnectionDefinitionManager.IsCredentialType(connection, true))
					{
						CredentialCount++;
					}
					else if (ConnectionDefinitionManager.IsDataEntryType(connection, true))
					{
						DataEntryCount++;
					}
					else if (ConnectionDefinitionManager.IsSessionType(connection, true))
					{
						if (connection.ConnectionType == ConnectionType.OpenVPN)
							VPNCount++;
						if (connection.ConnectionType == ConnectionType.Synchronizer)
							SynchronizerCount++;

						SessionCount++;
					}
					else if (ConnectionDefinitionManager.IsSessionScriptToolType(connection, true))
					{
						SessionScriptToolCount++;
					}
					else if (ConnectionDefinitionManager.IsDocumentType(connection, true))
					{
						DocumentCount++;
					}
					else if (ConnectionDefinitionManager.IsContactType(connection, true))
					{
						ContactCount++;
					}
				}
			}
		}
	}
}
