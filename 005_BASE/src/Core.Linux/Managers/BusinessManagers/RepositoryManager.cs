/*
 * Manages the repositories (vaults) of the current data source: it loads and caches their list,
 * tracks which one is selected, checks the user's access to them, gates them behind a master
 * password and moves connections from one to another. Unfiltered repositories live in
 * allRepositories, which is reused while the data source's ConnectionCacheID is unchanged or for
 * 30 seconds after loading. Refresh builds the sorted, access-filtered Repositories list from that
 * source. Save and delete calls go through the security data source and then call ResetCache, so
 * the next read reloads. Setting RepositoryID stores the choice on the data source, syncs the
 * offline engine and raises RepositoryChanged.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Daldevel.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// All state is static and shared by every caller, so cache and selection changes made by one
    /// caller are seen by all others.
    /// </summary>
    public static class RepositoryManager
    {
        #region Variables

        /// <summary>
        /// Measures the age of allRepositories; GetAllRepositories reuses the cache while this runs
        /// and shows at most 30000 ms, even when the cache ID does not match.
        /// </summary>
        private static readonly Stopwatch repositoryCacheStopwatch = new Stopwatch();

        /// <summary>
        /// Unfiltered list from the security data source, default repository (Guid.Empty) included;
        /// null means the next GetAllRepositories call must load it.
        /// </summary>
        private static RepositoryEntity[] allRepositories;
        /// <summary>
        /// ConnectionCacheID of the data source at load time; a non-empty match lets
        /// GetAllRepositories reuse the cache regardless of the stopwatch.
        /// </summary>
        private static string allRepositoriesCacheID;
        /// <summary>
        /// Sorted, access-filtered list built by Refresh; null makes the next Refresh rebuild it
        /// even without force.
        /// </summary>
        private static RepositoryEntity[] repositories;
        /// <summary>
        /// Per-repository lock state for the master password, looked up by repository ID in
        /// GetRepositorySecurity and extended in ValidateMasterPassword.
        /// </summary>
        private static List<RepositorySecurity> repositorySecurities;
        /// <summary>
        /// Repositories the current user may open, consulted by HasAccessToRepository when access
        /// is not checked server-side.
        /// </summary>
        private static Repository[] userRepositoryInfos = new Repository[0];

        #endregion Variables

        #region Static Constructor

        static RepositoryManager()
        {
            // Until a real list is assigned, only the default repository is listed, so an empty or
            // default ID passes HasAccessToRepository.
            UserRepositoryInfos = new[] { new Repository(System.Guid.Empty) };
            // GlobalRepositoryID has a private setter, so this is its only assignment in this
            // class.
            GlobalRepositoryID = new Guid("00000000-0000-0000-0000-000000910BA1");
        }

        #endregion Static Constructor

        #region Static Properties

        public static string DefaultName => UIResources.lblDefault;

        public static Guid DefaultRepositoryID => Guid.Empty;

        /// <summary>
        /// RepositoryID and several checks compare with ordinal ==, so this string is kept
        /// lowercase to match the lowercased getter.
        /// </summary>
        public static string DefaultRepositoryIDString => Guid.Empty.ToString().ToLowerInvariant();

        public static Guid GlobalRepositoryID { get; private set; }

        /// <summary>
        /// Needs at least two entries; a list holding only the None placeholder counts as one.
        /// </summary>
        public static bool HasMultipleRepositories => Repositories != null && Repositories.Length > 1;

        public static bool IsCurrentDefault => IsDefault(RepositoryID);

        public static bool IsGetRepositoryNameSupported => ConnectionService.DataSource.Security.IsGetRepositoryNameSupported;

        public static Boolean IsLocked { get; set; }

        /// <summary>
        /// Ordinal comparison; Guid.ToString yields lowercase hex and the RepositoryID getter
        /// lowercases, so casing matches.
        /// </summary>
        public static Boolean IsNoneRepositoryCurrent => String.Equals(RepositoryID, NoneRepositoryID.ToString());

        public static bool IsSupported
        {
            get
            {
                // Without a data source nothing repository-related is supported; many methods
                // below return an empty value on this.
                if (DataSourceService.DataSource == null)
                {
                    return false;
                }

                return DataSourceService.DataSource.Security.IsRepositorySupported;
            }
        }

        public static Boolean IsTransferRepositorySupported
        {
            get
            {
                // Short-circuit order matters: the data source's Security is only read once the
                // connection is ready, online and repository-capable.
                return ConnectionService.IsReady
                       && OfflineManager.IsOffline == false
                       && IsSupported
                       && ConnectionService.DataSource.Security.IsTransferRepositorySupported;
            }
        }

        /// <summary>
        /// Set only for the length of ChangeRepository's connection refresh, and reset in its
        /// finally block.
        /// </summary>
        public static Boolean KeepOfflineMode { get; set; }

        /// <summary>
        /// Sentinel for the "no repository" choice, distinct from DefaultRepositoryID (Guid.Empty);
        /// a new value is built on each read.
        /// </summary>
        public static Guid NoneRepositoryID => new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");

        /// <summary>
        /// Never null, so callers can iterate it before Refresh has run; it is then just empty.
        /// </summary>
        public static RepositoryEntity[] Repositories => repositories ?? new RepositoryEntity[0];

        public static RepositoryEntity Repository
        {
            get
            {
                if (Repositories == null)
                {
                    return null;
                }

                // Linear search with ordinal string equality, so an entity's IDString must have
                // the same casing as the lowercased RepositoryID to be found.
                foreach (var entity in Repositories)
                {
                    if (entity.IDString == RepositoryID)
                    {
                        return entity;
                    }
                }

                return null;
            }
        }

        public static string RepositoryID
        {
            get
            {
                // Returns an empty string, not the default ID, when there is no data source; an
                // unset ID on the data source means the default repository.
                if (DataSourceService.DataSource == null)
                {
                    return string.Empty;
                }

                if (String.IsNullOrEmpty(DataSourceService.DataSource.RepositoryID))
                {
                    return DefaultRepositoryIDString;
                }

                return DataSourceService.DataSource.RepositoryID.ToLowerInvariant();
            }
            set
            {
                if (DataSourceService.DataSource == null)
                {
                    return;
                }

                // While offline, a repository without a local cache is refused; the warning is
                // shown only on the main thread because it opens UI.
                if (OfflineManager.IsOffline)
                {
                    if (OfflineManager.OfflineModeAvailable(DataSourceService.DataSource, true, value) == false)
                    {
                        if (ThreadManager.IsMainThread)
                        {
                            UIService.ShowWarningMessage(MsgResources.VaultNotAvailableOffline, false);
                        }

                        return;
                    }
                }

                // Lowercasing before the comparison means a change in casing alone does not count
                // as a change and raises no event.
                value = value?.ToLowerInvariant();

                // Computed before the assignment below, and used at the end to decide whether
                // RepositoryChanged fires.
                Boolean change = DataSourceService.DataSource.RepositoryID != value;

                SecurityInfo securityInfo = null;
                WebServerInfo webServerInfo = null;

                // The security and web-server info are captured before the switch, so they can be
                // copied onto whichever offline engine is in place afterwards.
                if (DataSourceService.DataSource.OfflineEngine != null)
                {
                    securityInfo = DataSourceService.DataSource.OfflineEngine.SecurityInfoObject;
                    webServerInfo = DataSourceService.DataSource.OfflineEngine.WebServerInfo;
                }

                // An ID that does not parse as a Guid leaves Repository null while RepositoryID
                // still stores the raw lowercased value.
                DataSourceService.DataSource.Repository = Guid.TryParse(value, out Guid guid) ? RepositoryManager.GetRepository(guid) : null;
                DataSourceService.DataSource.RepositoryID = value;

                // In full offline mode the data source's cache version and ID are taken from the
                // engine and the data source is saved, so the choice is kept for offline use.
                if (OfflineManager.AllowOffline(OfflineMode.Full))
                {
                    BaseOfflineEngine offlineEngine = DataSourceService.DataSource.OfflineEngine;

                    if (offlineEngine != null)
                    {
                        DataSourceService.DataSource.ConnectionCacheVersion = offlineEngine.Version;
                        DataSourceService.DataSource.ConnectionCacheID = offlineEngine.CacheID.ToString();

                        if (securityInfo != null)
                        {
                            // Make sure the offline engine is using the same security info as the datasource
                            if (offlineEngine.SecurityInfoObject == null || offlineEngine.SecurityInfoObject.OfflineHash != securityInfo.OfflineHash)
                            {
                                offlineEngine.OfflineHash = securityInfo.OfflineHash;
                                offlineEngine.SecurityInfoObject = securityInfo;
                            }
                        }

                        //Update WebInfo
                        if (webServerInfo != null)
                        {
                            offlineEngine.WebServerInfo = webServerInfo;
                        }
                    }

                    OfflineManager.Save(DataSourceService.DataSource);
                }

                // Fires after saving; the sender is the newly selected RepositoryEntity, which is
                // null when it is not in Repositories.
                if (change)
                {
                    InvokeRepositoryChanged(Repository);
                }
            }
        }

        public static String RepositoryName => GetRepositoryName(RepositoryID);



        /// <summary>
        /// Created lazily on first access, so callers never see null.
        /// </summary>
        public static List<RepositorySecurity> RepositorySecurities => repositorySecurities ?? (repositorySecurities = new List<RepositorySecurity>());

        public static Boolean RepositorySwitchSupported
        {
            get
            {
                if (!IsSupported)
                {
                    return false;
                }

                if (DataSourceService.DataSource == null)
                {
                    return false;
                }

                return DataSourceService.DataSource.Security.IsRepositorySwitchSupported;
            }
        }

        public static Repository[] UserRepositoryInfos { get => userRepositoryInfos; internal set => userRepositoryInfos = value; }

        #endregion Static Properties

        #region Static Events

        public static event EventHandler RepositoryChanged;

        #endregion Static Events

        #region Private Properties

        /// <summary>
        /// Reads ConnectionService.DataSource, whereas most members above read
        /// DataSourceService.DataSource.
        /// </summary>
        private static SecuritySubDataSource SecurityDataSource
        {
            get
            {
                if (ConnectionService.DataSource == null)
                {
                    return null;
                }

                return ConnectionService.DataSource.Security;
            }
        }

        #endregion Private Properties

        #region Static Methods

        /// <summary>
        /// Returns false when repositories are unsupported or the target is already current
        /// (case-insensitive). Otherwise it selects the target, refreshes connections with
        /// KeepOfflineMode mirroring the offline state, and reports whether the selection actually
        /// took. For example, when offline and the target has no local cache, the setter refuses,
        /// RepositoryID stays unchanged and the result is false.
        /// </summary>
        public static Boolean ChangeRepository(Guid repositoryID)
        {
            if (IsSupported == false)
            {
                return false;
            }

            if (string.Equals(ConnectionService.DataSource.RepositoryID, repositoryID.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            RepositoryID = repositoryID.ToString();
            KeepOfflineMode = OfflineManager.IsOffline;

            try
            {
                ActionService.RefreshConnections(false, false, false, true, RefreshConnectionsMode.Normal);

                // repositoryID.ToString() is lowercase and the getter lowercases, so this ordinal
                // comparison detects exactly whether the setter accepted the ID.
                return RepositoryID == repositoryID.ToString();
            }
            finally
            {
                KeepOfflineMode = false;
            }
        }

        /// <summary>
        /// On a failed or cancelled master password check, the manager is marked locked, the
        /// connection not ready and the data source as cancelled by the user.
        /// </summary>
        public static void CheckRootMasterPassword(BaseConnectionDataSource dataSource)
        {
            IsLocked = false;

            if (ValidateMasterPassword(dataSource))
            {
                return;
            }

            IsLocked = true;
            ConnectionService.IsReady = false;
            dataSource.UserCancelled = true;

        }

        /// <summary>
        /// The cache is reset in finally, so a delete that throws or returns false still forces a
        /// reload on the next read.
        /// </summary>
        public static Boolean DeleteRepository(Guid repositoryID, Guid? newRepositoryID)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            try
            {
                return SecurityDataSource.DeleteRepository(repositoryID, newRepositoryID);
            }
            finally
            {
                RepositoryManager.ResetCache();
            }
        }

        /// <summary>
        /// Order of checks: no user support returns empty, offline returns the offline copy, not
        /// ready returns empty, then the cache is tried. For example, a list loaded with an empty
        /// cache ID is served from the cache for 30 s and reloaded after that; with a non-empty
        /// matching cache ID it is served regardless of age.
        /// </summary>
        public static RepositoryEntity[] GetAllRepositories(bool clone = true)
        {
            if (SecurityDataSource == null || SecurityDataSource.IsUserSupported == false)
            {
                return new RepositoryEntity[0];
            }

            if (OfflineManager.IsOffline)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            if (ConnectionService.IsReady == false)
            {
                return new RepositoryEntity[0];
            }

            if (allRepositories != null)
            {
                if (!String.IsNullOrEmpty(ConnectionService.DataSource.ConnectionCacheID) && allRepositoriesCacheID == ConnectionService.DataSource.ConnectionCacheID)
                {
                    return GetRepositoriesFromCache(true, clone);
                }

                if (repositoryCacheStopwatch.IsRunning && repositoryCacheStopwatch.ElapsedMilliseconds <= 30000L)
                {
                    return GetRepositoriesFromCache(true, clone);
                }
            }

            // Reached only on a cache miss; an unready data source also falls back to the offline
            // copy instead of querying.
            if (OfflineManager.IsOffline)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            if (ConnectionService.DataSource.IsReady == false)
            {
                return OfflineManager.GetOfflineRepositories();
            }

            // A null result leaves allRepositories null, so the cache ID and stopwatch are not
            // updated and the next call queries again.
            allRepositories = SecurityDataSource.GetRepositories(true);

            if (allRepositories == null)
            {
                return new RepositoryEntity[0];
            }

            allRepositoriesCacheID = ConnectionService.DataSource.ConnectionCacheID;

            repositoryCacheStopwatch.Restart();

            // Passing true keeps the default repository in the result; clone chooses between
            // copies and the cached instances themselves.
            return GetRepositoriesFromCache(true, clone);
        }

        /// <summary>
        /// Builds a new placeholder entity on each call; its ID comes from
        /// BusinessManager.RepositoryService, not from NoneRepositoryID above.
        /// </summary>
        public static RepositoryEntity GetNoneRepository()
        {
            return new RepositoryEntity
            {
                Name = UIResources.lblNone,
                ID = BusinessManager.RepositoryService.NoneRepositoryID
            };
        }

        public static Repository[] GetRepositoriesFromRole(String roleID)
        {
            if (IsSupported == false)
            {
                return new Repository[0];
            }

            // An unknown role yields an empty array instead of null.
            RoleEntity role = RoleManager.GetRole(roleID);

            if (role == null)
            {
                return new Repository[0];
            }

            return role.UserSecurity.GetRepositories();
        }

        public static RepositoryEntity GetRepository(Guid? repositoryId)
        {
            if (IsSupported == false)
            {
                return null;
            }

            // The None sentinel is answered with the placeholder without touching the cache; null
            // is then treated as the default repository.
            if (repositoryId == NoneRepositoryID)
            {
                return GetNoneRepository();
            }

            repositoryId = repositoryId ?? Guid.Empty;

            // Searches the uncloned cache and clones only the match, so callers can change the
            // returned entity without altering the cache.
            RepositoryEntity repository = GetAllRepositories(false).FirstOrDefault(e => e.ID == repositoryId);
            return (RepositoryEntity)repository?.Clone();
        }

        public static String GetRepositoryName(String repositoryId)
        {
            if (IsSupported == false)
            {
                return String.Empty;
            }

            // A null ID is treated as the default repository.
            if (repositoryId == null)
            {
                return GetRepositoryName(Guid.Empty);
            }

            return GetRepositoryName(repositoryId.ToGuid());
        }

        public static String GetRepositoryName(Guid? repositoryId)
        {
            if (IsSupported == false)
            {
                return String.Empty;
            }

            repositoryId = repositoryId ?? Guid.Empty;

            // An ID that is not in the list gives an empty name rather than null.
            var repo = GetAllRepositories(false).FirstOrDefault(e => e.ID == repositoryId);

            return repo?.Name ?? String.Empty;
        }

        public static Image GetRepositorySmallImage(String repositoryId, bool isPrivate = false)
        {
            if (IsSupported == false)
            {
                return null;
            }

            // The private flag takes precedence over the ID, even when that ID is null.
            if (isPrivate)
            {
                return ImageResources.GetSvgSmallImage(SvgNames.PrivateVaultRepository, ImagePaletteType.Default);
            }

            // A null ID resolves as the default repository through a recursive call with the empty
            // Guid's string.
            if (repositoryId == null)
            {
                var empty = Guid.Empty;
                return GetRepositorySmallImage(empty.ToString(), false);
            }

            RepositoryEntity repository = RepositoryManager.GetRepository(repositoryId.ToGuid());

            if (repository == null)
            {
                return null;
            }

            return repository.SmallImage;
        }

        /// <summary>
        /// Order of checks: unsupported, administrator, the None ID (case-sensitive match) and
        /// server-side access checks all grant access. Otherwise a null or empty ID maps to
        /// Guid.Empty and an unparsable one is refused. For example, "" becomes Guid.Empty, which
        /// the initial UserRepositoryInfos lists, so it is allowed.
        /// </summary>
        public static Boolean HasAccessToRepository(String repositoryID)
        {
            if (IsSupported == false || SecurityManager.IsAdministrator || String.Equals(repositoryID, NoneRepositoryID.ToString()))
            {
                return true;
            }

            if (DataSourceService.DataSource.Security.IsRepositoryAccessServerSide)
            {
                return true;
            }

            if (UserRepositoryInfos == null)
            {
                return false;
            }

            Guid repositoryIDGuid;

            if (String.IsNullOrEmpty(repositoryID))
            {
                repositoryIDGuid = Guid.Empty;
            }
            else
            {
                if (Guid.TryParse(repositoryID, out repositoryIDGuid) == false)
                {
                    return false;
                }
            }

            return UserRepositoryInfos.Any(r => r.ID == repositoryIDGuid);
        }

        /// <summary>
        /// Adds an existence check against GetAllRepositories to the access check; the ID is parsed
        /// again with the same rules.
        /// </summary>
        public static Boolean HasAccessToRepositoryAndExists(String repositoryID)
        {
            if (HasAccessToRepository(repositoryID) == false)
            {
                return false;
            }

            Guid repositoryIDGuid;

            if (String.IsNullOrEmpty(repositoryID))
            {
                repositoryIDGuid = Guid.Empty;
            }
            else
            {
                if (Guid.TryParse(repositoryID, out repositoryIDGuid) == false)
                {
                    return false;
                }
            }

            return RepositoryManager.GetAllRepositories(false).Any(r => r.ID == repositoryIDGuid);
        }

        public static void InvokeRepositoryChanged(RepositoryEntity repositoryChanged)
        {
            // The changed entity is passed as the sender, and handlers get empty args.
            RepositoryChanged?.Invoke(repositoryChanged, EventArgs.Empty);
        }

        /// <summary>
        /// Both comparisons are ordinal, so repositoryId must be lowercase to match; for example,
        /// an uppercase form of the current ID returns false. A null or empty ID means the default
        /// repository.
        /// </summary>
        public static Boolean IsCurrentRepository(string dataSourceId, string repositoryId)
        {
            if (DataSourceService.DataSourceID != dataSourceId)
            {
                return false;
            }

            if (String.IsNullOrEmpty(repositoryId))
            {
                repositoryId = DefaultRepositoryIDString;
            }

            if (RepositoryID != repositoryId)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null or empty counts as default, and the comparison with the empty Guid's string ignores
        /// case.
        /// </summary>
        public static Boolean IsDefault(String repositoryId)
        {
            if (string.IsNullOrEmpty(repositoryId))
            {
                return true;
            }

            return string.Equals(repositoryId, RepositoryManager.DefaultRepositoryIDString, StringComparison.InvariantCultureIgnoreCase);
        }

        public static Boolean IsRepositoryEmpty(Guid repositoryID)
        {
            if (SecurityDataSource == null)
            {
                return false;
            }

            return SecurityDataSource.IsRepositoryEmpty(repositoryID);
        }

        /// <summary>
        /// Does nothing when the list is already built unless force is set. The source list comes
        /// from the offline cache, or from the server, in which case it is saved for offline use.
        /// It is sorted, filtered by access, and replaced by a single None placeholder when empty.
        /// </summary>
        public static void Refresh(bool force = false)
        {
            if (!IsSupported)
            {
                repositories = new RepositoryEntity[0];
                return;
            }

            if (repositories != null && !force)
            {
                return;
            }

            RepositoryEntity[] rep = null;

            if (OfflineManager.IsOffline)
            {
                rep = OfflineManager.GetOfflineRepositories();
            }
            else
            {
                rep = DataSourceService.DataSource.Security.GetRepositories(true);
                OfflineManager.SaveOfflineRepositories(rep);
            }

            if (ArrayUtils.IsNullOrEmpty(rep))
            {
                repositories = new RepositoryEntity[] { RepositoryManager.GetNoneRepository() };
                return;
            }

            // Ordering by the boolean descending puts the default repository (Guid.Empty) first;
            // the rest follow by name, for example {B, default, A} becomes default, A, B.
            var reposList = rep.OrderByDescending(r => r.ID == Guid.Empty).ThenBy(r => r.Name).ToList();


            // Iterates backwards so that removing an entry does not skip the next one.
            for (int i = reposList.Count - 1; i >= 0; i--)
            {
                var repo = reposList[i];
                if (!HasAccessToRepository(repo.IDString))
                {
                    reposList.Remove(repo);
                }
            }

            // Everything may be filtered out by access, so the None placeholder is used here as
            // well.
            if (ArrayUtils.IsNullOrEmpty(reposList))
            {
                repositories = new RepositoryEntity[] { RepositoryManager.GetNoneRepository() };
                return;
            }

            repositories = reposList.ToArray();
        }

        public static Boolean RepositoryExists(string repositoryId, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            // The Guid's string form is compared case-insensitively, so uppercase or lowercase IDs
            // both match.
            var result = manager.GetAllRepositories().Any(r => string.Equals(r.ID.ToString(), repositoryId, StringComparison.InvariantCultureIgnoreCase));

            return result;
        }

        /// <summary>
        /// Answers whether a name is taken by another repository. An empty name reports true, so it
        /// is treated as unusable. The repository with repositoryId is excluded, so a repository
        /// keeps its own name: renaming "Prod" to "PROD" on itself returns false.
        /// </summary>
        public static Boolean RepositoryNameExists(String name, string repositoryId, ISecurityManager manager)
        {
            if (manager == null)
            {
                return false;
            }

            var repos = manager.GetAllRepositories();

            if (String.IsNullOrEmpty(name))
            {
                return true;
            }

            return repos.Any(r => !string.Equals(r.ID.ToString(), repositoryId, StringComparison.InvariantCultureIgnoreCase) && string.Compare(r.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }

        /// <summary>
        /// Clears both cached lists and stops the stopwatch; RepositorySecurities and the stored
        /// cache ID are left as they are.
        /// </summary>
        public static void ResetCache()
        {
            repositoryCacheStopwatch.Stop();
            repositoryCacheStopwatch.Reset();

            allRepositories = null;
            repositories = null;
        }

        public static SaveDataRowResult SaveRepository(RepositoryEntity repository)
        {
            if (SecurityDataSource == null)
            {
                return SaveDataRowResult.Error;
            }

            try
            {
                // The cache is reset even when the save throws, so the next read reloads from the
                // data source.
                return SecurityDataSource.SaveRepository(repository);
            }
            finally
            {
                RepositoryManager.ResetCache();
            }
        }

        public static void SetForcePrompt(BaseConnectionDataSource datasource = null)
        {
            RepositorySecurity repoSecurity = GetRepositorySecurity(datasource);

            if (repoSecurity == null)
            {
                return;
            }

            // Only locked entries are flagged; ValidateMasterPassword then prompts for them
            // instead of refusing at once.
            if (!repoSecurity.Locked)
            {
                return;
            }

            repoSecurity.ForcePrompt = true;
        }

        /// <summary>
        /// Moves connections to another repository. The selection is deep-cloned and sorted into
        /// folders, shortcut instances (grouped by connection ID) and plain connections.
        /// movingByFolder records which IDs leave each folder, so it can be decided whether a
        /// folder empties and moves itself or is copied. Then the repository is switched and each
        /// item is saved with the destination ID.
        /// </summary>
        public static void Transfer(Connection[] source, Guid destinationRepositoryID)
        {
            if (ArrayUtils.IsNullOrEmpty(source))
            {
                return;
            }

            var newGroups = new List<Connection>();
            var shortcutGroups = new Dictionary<Guid, List<Connection>>();

            var newConnections = new List<Connection>();

            var oldFolders = new List<Connection>();

            Dictionary<string, List<Guid>> movingByFolder = new Dictionary<string, List<Guid>>();

            // Works on clones so that changing Group and RepositoryID below does not alter the
            // caller's objects.
            source = source.Select(s => s.Clone(true, true)).ToArray();

            foreach (Connection selectedItem in source)
            {
                if (selectedItem.ConnectionType == ConnectionType.ConnectionGroup)
                {
                    newGroups.Add(selectedItem);
                    RegisterGroupAndID(movingByFolder, selectedItem);
                    continue;
                }

                // Each selected shortcut is one instance of a connection shown in several folders;
                // instances with the same ID are collected together.
                if (selectedItem.IsShortcut)
                {
                    if (!shortcutGroups.ContainsKey(selectedItem.ID))
                    {
                        shortcutGroups.Add(selectedItem.ID, new List<Connection>());
                    }

                    shortcutGroups[selectedItem.ID].Add(selectedItem);
                    continue;
                }

                newConnections.Add(selectedItem);
                RegisterGroupAndID(movingByFolder, selectedItem);
            }

            foreach (Guid id in shortcutGroups.Keys)
            {
                var group = shortcutGroups[id];

                var groupConnection = group.First();

                // When every folder instance of the connection is selected, the whole connection
                // moves with all its groups.
                if (groupConnection.Groups.Length == group.Count)
                {
                    newConnections.Add(groupConnection);
                    RegisterGroupAndID(movingByFolder, groupConnection, true);
                    continue;
                }

                // Otherwise the folders are split: with Groups {A, B, C} and A and C selected, the
                // transferred copy gets "A;C" and the source keeps "B".
                List<string> remainingShortcuts = groupConnection.Groups.ToList();
                List<string> transferedShortcuts = new List<string>();
                foreach (Connection transferring in group)
                {
                    remainingShortcuts.Remove(transferring.GroupMain);
                    transferedShortcuts.Add(transferring.GroupMain);
                }

                Connection transferConnection = groupConnection.Clone(false, true);
                Connection sourceConnection = ConnectionService.FindConnection(id);

                transferConnection.Group = transferedShortcuts.Aggregate((p, n) => p + ";" + n);
                sourceConnection.Group = remainingShortcuts.Aggregate((p, n) => p + ";" + n);


                //Action for Moving preservation
                Connection groupConnection2 = groupConnection.Clone(true, true);
                groupConnection2.Group = transferConnection.Group;
                RegisterGroupAndID(movingByFolder, groupConnection2, true);

                newConnections.Add(transferConnection);
                oldFolders.Add(sourceConnection);
            }

            foreach (Connection group in newGroups)
            {
                // A folder moves itself only if nothing stays behind in it or its subfolders once
                // the moving items are removed.
                var connections = ConnectionService.FindConnectionsInGroup(group.GroupMain).ToList();

                // The prefix match with a backslash takes in subfolders: "Servers" matches
                // "Servers\Web" but not "ServersOld".
                var folderRegistered = movingByFolder.Keys.Where(c => c == group.GroupMain || c.StartsWith(group.GroupMain + "\\")).ToArray();
                foreach (var c in folderRegistered)
                {
                    foreach (var id in movingByFolder[c])
                    {
                        connections.Where(x => x.ID == id).ToArray().ForEach(i => connections.Remove(i));
                    }
                }

                if (connections.Count == 0)
                {
                    newConnections.Add(group);
                    continue;
                }

                // Items remain in the source folder, so a Clone(false, true) copy of it is saved
                // to the destination instead of the folder itself.
                newConnections.Add(group.Clone(false, true));
            }

            // Source connections that keep some shortcuts are saved with their reduced groups
            // before the repository switch.
            oldFolders.ForEach(c => ConnectionService.SaveConnection(ConnectionService.DataSource, c));

            // Folders come first and are then ordered by path, so "A" is saved before "A\B" and
            // before any connection inside them.
            newConnections = newConnections.OrderBy(t => t.ConnectionType == ConnectionType.ConnectionGroup ? 0 : 1).ThenBy(c => c.Group).ToList();

            ThreadManager.Invoke(() =>
            {
                ChangeRepository(destinationRepositoryID);
                UIService.FrmMain.RefreshRepositories();
            }, false, false);

            //Group change
            List<(string, string)> movedGroups = new List<ValueTuple<string, string>>();

            foreach (Connection c in newConnections)
            {
                (string, string) moved = movedGroups.FirstOrDefault(x => c.Group.StartsWith(x.Item1));

                // When nothing matches, both parts are null; no prefix is replaced and g == ng
                // holds, which lets a folder be renamed below.
                string g = moved.Item1;
                string ng = moved.Item2;

                if (!String.IsNullOrWhiteSpace(ng))
                {
                    // Only the first occurrence of the old path is replaced.
                    Regex r = new Regex(Regex.Escape(g));
                    c.Group = r.Replace(c.Group, ng, 1);
                }

                // When FormatCopyName returns a different name, the path's last segment is
                // replaced and the mapping recorded: "Root\Web" renamed to X becomes "Root\X", and
                // a later "Root\Web\Db" then becomes "Root\X\Db".
                if (c.ConnectionType == ConnectionType.ConnectionGroup && g == ng)
                {
                    String oldName = c.Name;
                    c.Name = ConnectionService.FormatCopyName(c.Name, c.ConnectionType, c.ParentGroupName);

                    if (oldName != c.Name)
                    {
                        string oldGroup = c.Group;

                        string[] groups = c.Group.Split('\\');
                        groups[groups.Length - 1] = c.Name;

                        c.Group = String.Join("\\", groups);
                        movedGroups.Add(new ValueTuple<string, string>(oldGroup, c.Group));
                    }
                }

                // RepositoryID is set on each item, so the save targets the destination whatever
                // repository is currently selected.
                c.RepositoryID = destinationRepositoryID.ToString();
                ConnectionService.SaveConnection(
                        ConnectionService.DataSource, c);
            }
            //End Group change

            if (ConnectionService.DataSource.DataSourceType == DataSourceType.RemoteDesktopManagerDaldevel)
            {
                ((IRDMSConnectionDataSource)ConnectionService.DataSource).Client.ResetServerCache(ServerCacheElement.Connections);
            }

            ThreadManager.Invoke(() =>
            {
                // Connections are refreshed after all saves, so the moved items appear.
                ActionService.RefreshConnections(false, false, true, false, RefreshConnectionsMode.Normal);
            }, false, false);
        }

        public static void UnlockRepository(RepositorySecurity repository, Byte[] hash)
        {
            if (repository == null)
            {
                return;
            }

            // Clears both flags and stores the hash that ValidateMasterPassword later compares
            // with the repository's current hash.
            repository.Locked = false;
            repository.ForcePrompt = false;
            repository.LastConfirmedPasswordHash = hash;
        }

        /// <summary>
        /// Returns true without prompting when no master password is enabled, when the repository
        /// no longer exists, or when the stored hash still matches. A locked entry without a forced
        /// prompt returns false at once. Otherwise it asks until the password verifies or the user
        /// gives an empty answer.
        /// </summary>
        public static bool ValidateMasterPassword(BaseConnectionDataSource datasource = null)
        {
            if (datasource == null)
            {
                datasource = DataSourceService.DataSource;
            }

            if (!datasource.MasterPasswordEnabled)
            {
                return true;
            }

            RepositorySecurity repoSecurity = GetRepositorySecurity(datasource);

            if (repoSecurity != null && repoSecurity.Locked && !repoSecurity.ForcePrompt)
            {
                return false;
            }

            if (repoSecurity == null)
            {
                // First check for this repository: an entry is created with true and an empty hash
                // and kept for later calls.
                repoSecurity = new RepositorySecurity(datasource.RepositoryID.ToGuid(), true, new Byte[0]);
                RepositorySecurities.Add(repoSecurity);
            }

            // GetRepository also returns null when repositories are unsupported, which counts here
            // as nothing to protect.
            RepositoryEntity repositoryEntity = GetRepository(repoSecurity.ID);

            if (repositoryEntity == null)
            {
                return true; //Repository doesn't exist anymore
            }

            repoSecurity.ForcePrompt = false;

            // A stored hash that differs from the repository's current hash locks again, for
            // example after the password is changed; a null current hash is compared as an empty
            // one.
            if (!(repoSecurity.LastConfirmedPasswordHash.SequenceEqual(repositoryEntity.RepositorySettings.MasterPasswordHash ?? new Byte[0])))
            {
                repoSecurity.Locked = true;
            }

            if (repoSecurity.Locked == false)
            {
                return true;
            }

            Byte[] refMasterPasswordHash = repositoryEntity.RepositorySettings.MasterPasswordHash;

            if (refMasterPasswordHash == null || refMasterPasswordHash.Length == 0)
            {
                //the repository lost its password somehow. There is no reason to nag the user
                UnlockRepository(repoSecurity, repoSecurity.LastConfirmedPasswordHash);
                return true;
            }
            string password;
            do
            {
                // Cancelling or entering nothing returns false and leaves the entry locked; a
                // wrong password asks again.
                password = UIService.ShowVaultLogin(repositoryEntity.Name, repositoryEntity.LargeImage);

                if (string.IsNullOrEmpty(password))
                {
                    return false;
                }
            }
            while (!Cryptography.Managed.VerifyPassword(Encoding.UTF8.GetBytes(password), refMasterPasswordHash));

            // The verified reference hash is stored, so later calls match without prompting until
            // the repository's hash changes.
            UnlockRepository(repoSecurity, refMasterPasswordHash);

            return true;
        }
        #endregion Static Methods

        #region Private Static Methods

        /// <summary>
        /// Requires allRepositories to be non-null; every caller in this class passes
        /// includeDefault true.
        /// </summary>
        private static RepositoryEntity[] GetRepositoriesFromCache(Boolean includeDefault, bool clone)
        {
            IEnumerable<RepositoryEntity> repositoryEntities = allRepositories.Select(r => (clone ? ((RepositoryEntity)r.Clone()) : r));

            if (!includeDefault)
            {
                return repositoryEntities.Where(a => a.ID != Guid.Empty).ToArray();
            }

            return repositoryEntities.ToArray();

        }

        /// <summary>
        /// Returns null when the master password is disabled, which callers treat as nothing to
        /// lock.
        /// </summary>
        private static RepositorySecurity GetRepositorySecurity(BaseConnectionDataSource datasource)
        {
            if (datasource == null)
            {
                datasource = DataSourceService.DataSource;
            }

            if (!datasource.MasterPasswordEnabled)
            {
                return null;
            }

            // The data source's RepositoryID string is converted with ToGuid to find the matching
            // entry.
            Guid reposiotryID = datasource.RepositoryID.ToGuid();

            return RepositorySecurities.FirstOrDefault(r => r.ID == reposiotryID);
        }

        /// <summary>
        /// Normally records the connection only under its main folder; with moveAll it is recorded
        /// under every folder in Groups, as for a shortcut whose selected instances all move.
        /// </summary>
        private static void RegisterGroupAndID(Dictionary<string, List<Guid>> movingByFolder, Connection connection, bool moveAll = false)
        {
            if (moveAll == false)
            {
                if (!movingByFolder.ContainsKey(connection.GroupMain))
                {
                    movingByFolder.Add(connection.GroupMain, new List<Guid>());
                }

                movingByFolder[connection.GroupMain].Add(connection.ID);
                return;
            }

            foreach (var group in connection.Groups)
            {
                if (!movingByFolder.ContainsKey(group))
                {
                    movingByFolder.Add(group, new List<Guid>());
                }

                movingByFolder[group].Add(connection.ID);
            }
        }

        #endregion Private Static Methods
    }
}
