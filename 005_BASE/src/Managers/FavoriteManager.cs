/*
 * Manages favorite connections in three forms: shared favorites flagged on the connection itself,
 * legacy favorites listed in user options, and local favorites kept as connection IDs in named
 * folders of one static FavoriteFolderContainer. LoadFolders builds that container from the local
 * file and prefers a roaming copy when the data source returns one. It then migrates legacy
 * favorites if no local file existed and refreshes the stored payloads. Adding, removing,
 * importing and migrating favorites save through SaveFavoriteFolders. It stamps a new cache ID,
 * writes the local file and, when supported, pushes the same content to the data source as roaming
 * settings.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class FavoriteManager
	{
		/// <summary>
		/// Null until LoadFolders or ImportFolderContainer sets it. Folders handles null, but
		/// AddFolder, DeleteFolder, GetFolder and the methods built on them need it set first.
		/// </summary>
		private static FavoriteFolderContainer folderContainer;

		public static bool AllowLocalFavorites => !Kernel.DataSourceService.DataSourceSettings.DisableLocalFavorites;
		public static ICustomConnectionFolder[] Folders
		{
			get
			{
				if (folderContainer == null)
					return new ICustomConnectionFolder[0];

				var result = folderContainer.Folders.ToArray();
				return result;
			}
		}

		public static bool IsCurrent
		{
			get
			{
				if (Kernel.DataSourceService.DataSourceSettings == null)
					return false;

				return Kernel.UIService.ViewMode == ViewMode.Favorite;
			}
		}

		private static bool HasRoamingFavorites => File.Exists(Kernel.FileService.CurrentFavoriteFolderListFileName);

		public static void AddFolder(string currentGroup, string name)
		{
			folderContainer.Folders.Add(new FavoriteFolder(currentGroup, name));
		}

		public static void AddInRoot(Connection connection)
		{
			GetFolder(string.Empty).Add(connection);
		}

		public static void AddToFavorite(Connection connection, string folderName)
		{
			// A connection already in any local folder is left where it is, so it is neither moved
			// nor duplicated.
			if (connection == null || IsLocalFavorite(connection))
				return;

			connection.ClearFavoriteStatus();

			// GetFolder creates the folder when no folder has that name. A null or empty name
			// means the root folder.
			GetFolder(folderName).Add(connection);

			SaveFavoriteFolders();
		}

		public static void DeleteFolder(string name)
		{
			var folder = folderContainer.Find(name);
			if (folder == null)
				return;

			folderContainer.Folders.Remove(folder);
		}

		public static bool FolderExists(string name)
		{
			return GetFolder(name, false) != null;
		}

		/// <summary>
		/// Returns an empty array until the connection service is ready or offline. Shortcut copies
		/// are skipped so each shortcut appears once through its root. Matches from the shared list
		/// come first, then those from the private list.
		/// </summary>
		public static Connection[] GetFavorites(FavoriteView favoriteUI)
		{
			if (Kernel.ConnectionService.IsReadyOrOffline == false)
				return new Connection[0];

			var result = new List<Connection>();

			foreach (Connection connection in ConnectionManager.Connections)
			{
				if (!connection.IsShortcut || connection.IsShortcutRoot)
				if (FavoriteManager.IsFavorite(connection, favoriteUI))
					result.Add(connection);
			}

			foreach (Connection connection in PrivateConnectionManager.Connections)
			{
                if (!connection.IsShortcut || connection.IsShortcutRoot)
                    if (FavoriteManager.IsFavorite(connection, favoriteUI))
					result.Add(connection);
			}

			return result.ToArray();
		}

		public static FavoriteFolderContainer GetFolderContainer()
		{
			return folderContainer;
		}

		public static void ImportFolderContainer(FavoriteFolderContainer container)
		{
			folderContainer = container;
			SaveFavoriteFolders();
		}

		public static bool IsFavorite(Connection connection, FavoriteView favoriteUI)
		{
			if (connection == null)
				return false;

			// The view enables kinds of favorites. All and AllViewTypeSorted check shared and
			// local, Shared checks only shared, Current and UIViewMenu check only local, and
			// LocalLegacy checks only legacy. Disabling shared or local favorites in the data
			// source settings turns those checks off, so the Shared view with shared favorites
			// disabled always returns false.
			bool isAll = favoriteUI == FavoriteView.All || favoriteUI == FavoriteView.AllViewTypeSorted;
			bool isSharedUIFavorite = Kernel.ConnectionService.DataSourceSettings.DisableSharedFavorites == false && (isAll || favoriteUI == FavoriteView.Shared);
			bool isCurrentUIFavorite = Kernel.ConnectionService.DataSourceSettings.DisableLocalFavorites == false && (isAll || favoriteUI == FavoriteView.Current || favoriteUI == FavoriteView.UIViewMenu);
			bool isLegacyUIFavorite = Kernel.ConnectionService.DataSourceSettings.DisableLocalFavorites == false && favoriteUI == FavoriteView.LocalLegacy;

			if (isSharedUIFavorite && IsSharedFavorite(connection))
				return true;
			if (isCurrentUIFavorite && IsLocalFavorite(connection))
				return true;
			if (isLegacyUIFavorite && IsLocalLegacyFavorite(connection))
				return true;

			return false;
		}

		public static bool IsLocalFavorite(Connection connection)
		{
			if (connection == null)
				return false;

			// Folder IDs are compared as lowercase strings, so the connection ID is lowercased to
			// match.
			string id = connection.ID.ToString().ToLowerInvariant();

			foreach (FavoriteFolder f in Folders)
			{
				if (f != null && f.IDs.Contains(id))
					return true;
			}

			return false;
		}

		public static bool IsLocalLegacyFavorite(Connection connection)
		{
			if (connection == null)
				return false;

			return Kernel.OptionService.OptionExtension.UserFavorites.Contains(connection.ID);
		}

		public static bool IsSharedFavorite(Connection connection)
		{
			if (connection == null)
				return false;

			return connection.IncludeInFavorite;
		}

		public static void LoadFolders(BaseConnectionDataSource dataSource)
		{
			// A fresh empty container is set even when returning early, so later calls never see
			// the previous data source's folders.
			folderContainer = new FavoriteFolderContainer();

			if (dataSource == null)
				return;

			if (Kernel.ConnectionService.IsReadyOrOffline == false)
				return;

			string currentFileName = Kernel.FileService.CurrentFavoriteFolderListFileName;

			bool existingFolder = false;

			if (File.Exists(currentFileName))
			{
				folderContainer = SerializationManager.LoadObjectFromFile<FavoriteFolderContainer>(Kernel.FileService.CurrentFavoriteFolderListFileName, true);
				existingFolder = true;
			}

			if (dataSource.SupportRoamingSettings && Kernel.ConnectionService.IsReady)
			{
				// A non-null result from the server replaces what was read from the local file
				// entirely.
				FavoriteFolderContainer roaming = GetFolderContainerFromServer(dataSource, folderContainer);
				if (roaming != null)
					folderContainer = roaming;
			}

			// Migration runs only when no local file existed, copying legacy favorites into the
			// root folder.
			if (!existingFolder)
				MigrateFolders();

			UpdatePayloads();
		}

		public static void MigrateFolders()
		{
			// Also returns when the local folder file already exists, so legacy favorites are not
			// merged into existing folders.
			if (Kernel.ConnectionService.IsReady == false || OfflineManager.IsOffline || HasRoamingFavorites)
				return;

			Connection[] connections = GetFavorites(FavoriteView.LocalLegacy);

			FavoriteFolder folder = GetFolder(string.Empty);

			foreach (var c in connections)
				folder.Add(c);

			SaveFavoriteFolders();
		}

		public static void RemoveFromFavorite(Connection connection)
		{
			if (connection == null)
				return;

			var folder = GetFolder(connection);
			if (folder == null)
				return;

			connection.ClearFavoriteStatus();

			folder.Remove(connection);

			SaveFavoriteFolders();
		}

		public static void SaveFavoriteFolders()
		{
			if (folderContainer == null)
				folderContainer = new FavoriteFolderContainer();

			// The new cache ID is saved with both the local and the roaming copy. It is the value
			// LoadFolders later sends to the server with its request.
			folderContainer.CacheID = Guid.NewGuid().ToString();

			SerializationManager.SaveObjectToFile(Kernel.FileService.CurrentFavoriteFolderListFileName, folderContainer);

			if (Kernel.DataSourceService.DataSource.SupportRoamingSettings == false)
				return;

			string serializedFolderContainer = SerializationManager.SaveObjectToString(folderContainer);

			try
			{
				Kernel.DataSourceService.DataSource.SaveUserRoamingSettings(UserRoamingSettingType.Favorites, folderContainer.CacheID, serializedFolderContainer);
			}
			catch (Exception ex)
			{
				LogManager.LogError(new TryGoOfflineException(ex.Message, ex));
			}
		}

		public static bool SupportLocalFavorite(Connection connection)
		{
			// Local favorites are unavailable while the private connection view is current, and
			// groups and reports never support them.
			if (Kernel.PrivateConnectionService.IsCurrent)
				return false;

			return AllowLocalFavorites && connection != null && connection.ConnectionType != ConnectionType.Group && connection.ConnectionType != ConnectionType.Report;
		}

		internal static void UpdatePayloads()
		{
			if (Kernel.ConnectionService.IsReady == false || OfflineManager.IsOffline)
				return;

			if (folderContainer == null)
				return;
			
			// Collects whether any folder's stored payload changed, so the file is rewritten at
			// most once and only when something changed.
			var save = false;
			foreach (FavoriteFolder f in folderContainer.Folders)
			{
				foreach (var id in f.IDs)
				{
					var connection = Kernel.ConnectionService.FindConnection(id);
					if (connection != null)
						save |= f.UpdatePayload(connection);
				}
			}

			if (save)
				SaveFavoriteFolders();
		}

		/// <summary>
		/// Folder names are matched exactly, and null maps to the empty root name. With create
		/// false a missing name returns null, which FolderExists relies on.
		/// </summary>
		private static FavoriteFolder GetFolder(string folderName, bool create = true)
		{
			if (folderName == null)
				folderName = string.Empty;

			foreach (FavoriteFolder f in folderContainer.Folders)
				if (f.Name == folderName)
					return f;

			if (!create)
				return null;

			var result = new FavoriteFolder(folderName);
			folderContainer.Folders.Add(result);
			return result;
		}

		private static FavoriteFolder GetFolder(Connection connection)
		{
			if (connection == null)
				return null;

			string id = connection.ID.ToString().ToLowerInvariant();

			foreach (FavoriteFolder f in folderContainer.Folders)
				if (f.IDs.Contains(id))
					return f;

			return null;
		}

		/// <summary>
		/// Sends the current cache ID, which is empty when there is no container, and deserializes
		/// any non-empty answer. An empty answer or an exception gives null, so the caller keeps
		/// its local container.
		/// </summary>
		private static FavoriteFolderContainer GetFolderContainerFromServer(BaseConnectionDataSource dataSource, FavoriteFolderContainer current)
		{
			string cacheID = string.Empty;
			if (current != null)
				cacheID = folderContainer.CacheID;
			
			try
			{
				string settings = dataSource.GetUserRoamingSettings(UserRoamingSettingType.Favorites, cacheID);
				if (!string.IsNullOrEmpty(settings))
					return SerializationManager.LoadObjectFromString<FavoriteFolderContainer>(settings, false);
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}

			return null;
		}
	}
}
