/*
 * Keeps a per-data-source offline cache of connections and settings, and moves edits between that
 * cache and the live data source. It works out the allowed offline mode from policy, the data
 * source, its settings and custom security. It keeps one engine per data source and repository and
 * moves the current data source between online and offline. Merge copies connections into a queue
 * that a background consumer, started by the static constructor, groups by data source and writes
 * in batches; Save runs DoSave on a pool thread to store security, repository, expiration and
 * settings. Connection, VPN, macro and credential log events are written as encrypted files when
 * synchronization is allowed and replayed to the log by ProcessOfflineData. SyncOfflineChanges
 * snapshots engine state, lets the user accept or reject each offline edit, and restores the
 * snapshot if the dialog is declined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
  public static partial class OfflineManager
  {
    /// <summary>
    /// Signature for Saving handlers; the argument is the data source whose offline metadata DoSave
    /// has just written.
    /// </summary>
    public delegate void OfflineSaveEventHandler(BaseConnectionDataSource dataSource);

    /// <summary>
    /// Raised as the last step of DoSave, on the pool thread that runs it, while the engine batch
    /// is still open and only if the data source is still the current one.
    /// </summary>
    public static event OfflineSaveEventHandler Saving;

    public static bool AllowExport => false;

    /// <summary>
    /// When false, AllowOffline answers from a known cached or last-known mode without recomputing,
    /// and OfflineMode leaves out the data source settings and custom security masks.
    /// </summary>
    public static bool AllowOfflineCheck { get; set; } = true;

    /// <summary>
    /// True only when there is a current data source and its computed mode contains every bit of
    /// Edit.
    /// </summary>
    public static bool AllowOfflineEdit => Kernel.ConnectionService.DataSource != null && AllowOffline(OfflineMode.Edit);

    /// <summary>
    /// Null when no data source is current; every member below that starts from
    /// CurrentOfflineEngine returns early in that case.
    /// </summary>
    public static BaseOfflineEngine CurrentOfflineEngine => Kernel.ConnectionService.DataSource?.OfflineEngine;

    public static bool HasOfflineChanges
    {
      get
      {
        // The stopwatch scope only times the checks; it does not change the result.
        using (DebugStopwatchManager.Create("HasOfflineChanges"))
        {
          BaseOfflineEngine currentOfflineEngine = CurrentOfflineEngine;
          if (currentOfflineEngine == null)
            return false;
          // While SyncOfflineChanges is applying edits they are not reported as pending, so the UI
          // does not offer a second sync at the same time.
          if (IsSyncingChanges)
            return false;
          // A missing offline file means nothing can be pending, whatever the engine holds in
          // memory.
          if (!OfflineFileExists(currentOfflineEngine))
            return false;
          return AllowOffline(currentOfflineEngine.DataSource) && currentOfflineEngine.HasOfflineChanges;
        }
      }
    }

    public static bool IsGoingOffline { get; private set; }

    public static bool IsManageCacheSupported
    {
      get
      {
        OfflineEngineType offlineEngineType = OfflineEngineType;
        // OpenMCDF, the first version, is left out; only the v2 and SQLite engines support cache
        // management.
        return offlineEngineType == OfflineEngineType.OpenMCDFv2 || offlineEngineType == OfflineEngineType.SQLite;
      }
    }

    public static bool IsOffline => Kernel.ConnectionService.DataSource != null && Kernel.ConnectionService.DataSource.IsOffline;

    /// <summary>
    /// Online always counts as writable; offline counts only when the computed mode includes Edit.
    /// </summary>
    public static bool IsOnlineOrWritableOffline => !IsOffline || AllowOffline(OfflineMode.Edit);

    public static bool IsSupported => Kernel.ConnectionService.DataSource != null && OfflineModeAvailable(Kernel.ConnectionService.DataSource);

    /// <summary>
    /// Set for the whole of SyncOfflineChanges so that a nested call returns at once instead of
    /// syncing twice.
    /// </summary>
    public static bool IsSyncingChanges { get; private set; }

    public static OfflineEngineType OfflineEngineType
    {
      get
      {
        OfflineEngineType e = Kernel.OptionService.Options.OfflineEngineType;
        // The option value None maps to OpenMCDFv2, the same engine the factory at the end of the
        // class uses for any unlisted type.
        return e == OfflineEngineType.None ? OfflineEngineType.OpenMCDFv2 : e;
      }
    }

    public static OfflineMode OfflineMode
    {
      get
      {
        // Without a current data source every later mask would have nothing to read, so Disabled
        // is returned.
        if (Kernel.ConnectionService.DataSource == null)
          return OfflineMode.Disabled;
        BaseConnectionDataSource dataSource = Kernel.ConnectionService.DataSource;
        // Start from the intersection of policy, the data source's own mode and what the data
        // source type supports; a type without offline support contributes Disabled, which keeps
        // none of the Edit bits.
        OfflineMode offlineMode = PolicyManager.Policy.OfflineMode & dataSource.OfflineMode & (dataSource.SupportOfflineMode ? OfflineMode.Edit : OfflineMode.Disabled);
        // Before the connection service is ready, repository, settings and security are not
        // consulted, so this early value can be wider than the final one.
        if (!Kernel.ConnectionService.IsReady)
          return offlineMode;
        // Three more masks are applied: a repository that forbids offline gives 0, clearing every
        // bit, while a missing or permitting repository gives 7, leaving the low three bits as
        // they are; settings apply only when AllowOfflineCheck is on; custom security applies only
        // when checks are on and the data source supports security, otherwise Edit is used.
        return (OfflineMode) ((int) offlineMode & (dataSource.Repository?.IsAllowedOffline ?? true ? 7 : 0) & (AllowOfflineCheck ? (int) Kernel.ConnectionService.DataSourceSettings.OfflineMode : 7)) & (AllowOfflineCheck && dataSource.IsSecuritySupported ? SecurityManager.CustomSecurity.OfflineMode : OfflineMode.Edit);
      }
    }

    public static SecureString Password
    {
      // Only Password security exposes the stored value, which ChangeOfflineSecurity writes as a
      // hash; any other security mode yields an empty secure string.
      get => Kernel.OptionService.Options.OfflineSecurity != OfflineSecurity.Password ? StringUtils.EmptySecureString : Kernel.OptionService.Options.OfflinePassword;
    }

    public static string PrivateConnectionCacheID => CurrentOfflineEngine?.PrivateConnectionCacheID;

    public static string PrivateConnections => CurrentOfflineEngine?.PrivateConnections;

    /// <summary>
    /// Engines cached under "{data source ID}_{repository ID in lower case}", or "{data source
    /// ID}__META" for the meta engine; read and written only under engineMappingsLock.
    /// </summary>
    private static Dictionary<string, BaseOfflineEngine> engineMappings;

    private static object engineMappingsLock;

    /// <summary>
    /// Most recent mode computed for a data source while checks were on and the data source service
    /// was ready; AllowOffline prefers it over the persisted LastKnownOfflineMode.
    /// </summary>
    private static Dictionary<BaseConnectionDataSource, OfflineMode> lastGoodKnownOfflineMode;

    private static object lastGoodKnownOfflineModeLock;

    /// <summary>
    /// Carries merge requests from Merge to ProcessQueue, which both the background consumer and
    /// Close run against this same queue.
    /// </summary>
    private static BlockingQueue<OfflineActionSync> queue;

    /// <summary>
    /// True only during SecurityManager.SetOfflineSecurityInfo inside LoadSecurity, so calls to
    /// SetUserOverrides made while security loads do not overwrite the cached overrides.
    /// </summary>
    private static bool isLoadingSecurity;

    /// <summary>
    /// Appended to offline log file names so that files written within the same second get distinct
    /// names; starts at 1 and is incremented per file.
    /// </summary>
    private static int offlineOperationCounter;

    static OfflineManager()
    {
		OfflineManager.engineMappings = new Dictionary<string, BaseOfflineEngine>();
		OfflineManager.engineMappingsLock = new object();
		OfflineManager.lastGoodKnownOfflineMode = new Dictionary<BaseConnectionDataSource, OfflineMode>();
		OfflineManager.lastGoodKnownOfflineModeLock = new object();
		OfflineManager.queue = new BlockingQueue<OfflineManager.OfflineActionSync>();
		OfflineManager.offlineOperationCounter = 1;
		OfflineManager.AllowOfflineCheck = true;
		// The consumer starts on a pool thread as soon as the type is first used and keeps running
		// ProcessQueue until the queue reports stopped.
		ThreadPool.QueueUserWorkItem(new WaitCallback(OfflineManager.MergeThread), OfflineManager.queue);
    }

    /// <summary>
    /// One queued merge: copies of the connections plus the data source they must be written to;
    /// ProcessQueue groups these by data source ID.
    /// </summary>
    private class OfflineActionSync
    {
      public Connection[] Connections { get; set; }

      public BaseConnectionDataSource DataSource { get; set; }
    }

    /// <summary>
    /// This overload defaults to Synchronize, while the data source overload below defaults to
    /// Overwrite.
    /// </summary>
    public static bool AllowOffline(OfflineMode mode = OfflineMode.Synchronize) => AllowOffline(Kernel.ConnectionService.DataSource, mode);

    /// <summary>
    /// Resolves a mode and tests whether it contains every bit of mode. The current data source is
    /// recomputed and remembered; other data sources use the remembered or persisted value, and
    /// only an Unknown value falls back to the data source's own check.
    /// </summary>
    public static bool AllowOffline(BaseConnectionDataSource dataSource, OfflineMode mode = OfflineMode.Overwrite, bool acceptUnknownLastKnownOfflineMode = true)
    {
      if (dataSource == null)
        return false;
      // Start from the persisted value and replace it with the in-memory one when this session has
      // already computed a mode for this data source.
      OfflineMode offlineMode = dataSource.LastKnownOfflineMode;
      lock (OfflineManager.lastGoodKnownOfflineModeLock)
      {
        if (OfflineManager.lastGoodKnownOfflineMode.ContainsKey(dataSource))
          offlineMode = OfflineManager.lastGoodKnownOfflineMode[dataSource];
      }
      // With checks off, any known mode answers directly; Unknown falls through to the fuller
      // resolution below.
      if (!OfflineManager.AllowOfflineCheck && offlineMode != OfflineMode.Unknown)
        return (offlineMode & mode) == mode;
      if (dataSource == Kernel.ConnectionService.DataSource)
      {
        // The current data source is always recomputed from policy, settings and security rather
        // than trusted from the cache.
        offlineMode = OfflineManager.OfflineMode;
        // The result is cached and persisted only with checks on and the data source service
        // ready, so a partial value computed during start-up is not stored.
        if (OfflineManager.AllowOfflineCheck && Kernel.DataSourceService.IsReady)
        {
          lock (OfflineManager.lastGoodKnownOfflineModeLock)
          {
            OfflineManager.lastGoodKnownOfflineMode.AddOrUpdate<BaseConnectionDataSource, OfflineMode>(dataSource, offlineMode);
            // Options are saved only when the persisted value really changes, which keeps repeated
            // checks from writing the options file each time.
            if (dataSource.LastKnownOfflineMode != offlineMode)
            {
              dataSource.LastKnownOfflineMode = offlineMode;
              Kernel.OptionService.SaveOptions(false);
            }
          }
          // A Disabled result discards the current data source's offline file, so data cached
          // under an earlier, wider mode is not kept.
          if (offlineMode == OfflineMode.Disabled)
            dataSource.OfflineEngine.ClearOfflineFile(false);
        }
        // A bit test, not equality: if the computed mode holds Synchronize but not all of Edit,
        // asking for Synchronize gives true and asking for Edit gives false.
        return (offlineMode & mode) == mode;
      }
      // For a data source that is not current, a known remembered or persisted value answers
      // without recomputing.
      if (offlineMode != OfflineMode.Unknown)
        return (offlineMode & mode) == mode;
      // With an Unknown value the data source's own check decides; an Unknown last-known mode
      // counts as permission here, while the stricter branch below requires a known last mode
      // containing the bits.
      if (acceptUnknownLastKnownOfflineMode)
        return dataSource.AllowOffline(mode) && (dataSource.LastKnownOfflineMode == OfflineMode.Unknown || (dataSource.LastKnownOfflineMode & mode) == mode);
      return dataSource.AllowOffline(mode) && dataSource.LastKnownOfflineMode != OfflineMode.Unknown && (dataSource.LastKnownOfflineMode & mode) == mode;
    }

    public static void ChangeOfflineSecurity(OfflineSecurity offlineSecurity, string offlinePassword, bool promptForPassword)
    {
        // The wait dialog stays up until the finally block, even when a step throws.
        Kernel.UIService.ShowWaitProgress(MsgResources.ConfiguringOfflineDataSecuritySettings + "...", 500);
        try
        {
          // The connection string and offline password of each offline-enabled data source are
          // captured before ResetOfflinePassword runs, so the pre-reset values are what
          // SavePassword writes back.
          var tuples = Kernel.DataSourceService.DataSources.Where(ds => AllowOffline(ds)).Select(ds => new
          {
            DataSource = ds,
            ConnectionString = ConnectionString(ds),
            OfflinePassword = ds.OfflinePassword
          }).ToList();
          // Only the hash of the new password is kept; CompareAndMigrateOfflinePassword hashes the
          // typed password the same way to check it.
          offlinePassword = EncryptionManager.CreateHash(offlinePassword);
          Kernel.OptionService.Options.PromptForOfflineAccess = promptForPassword;
          // Security mode and stored hash are replaced only when one of them differs; switching
          // away from Password stores an empty secure string.
          if (Kernel.OptionService.Options.OfflineSecurity != offlineSecurity || StringUtils.FromSecureString(Kernel.OptionService.Options.OfflinePassword) != offlinePassword)
          {
            Kernel.OptionService.Options.OfflineSecurity = offlineSecurity;
            Kernel.OptionService.Options.OfflinePassword = offlineSecurity == OfflineSecurity.Password ? offlinePassword.ToSecureString() : StringUtils.EmptySecureString;
          }
          // Options are saved even when nothing but PromptForOfflineAccess changed.
          Kernel.OptionService.SaveOptions(false);
          Kernel.DataSourceService.DataSources.ForEach(ds => ds.ResetOfflinePassword());
          // Each captured data source rewrites its password entry through its engine using the
          // values captured above.
          tuples.ForEach(f => f.DataSource.OfflineEngine.SavePassword(f.ConnectionString, f.OfflinePassword));
        }
        finally
        {
          Kernel.UIService.HideWaitProgress();
        }
    }

    public static void Clear(BaseConnectionDataSource dataSource = null, bool clearDataSourceCache = true)
    {
      // A null argument means the current data source; when that is null too, AllowOffline returns
      // false and nothing happens.
      if (dataSource == null)
        dataSource = Kernel.ConnectionService.DataSource;
      if (!AllowOffline(dataSource))
        return;
      // The engine is always cleared; the data source's cache identity is reset only when
      // clearDataSourceCache is true.
      dataSource.OfflineEngine.ClearEngine();
      if (!clearDataSourceCache)
        return;
      dataSource.ConnectionCacheID = null;
      // Dropping the cache ID and replacing the version with a fresh eight-byte array makes the
      // data source drop the identity and version taken from the cleared cache.
      dataSource.ConnectionCacheVersion = new byte[8];
    }

    public static void ClearAllOfflineFiles()
    {
      Kernel.UIService.ShowWaitProgress(MsgResources.ClearingOfflineData, 500);
      try
      {
        // Only data sources that currently allow offline are cleared; the list is materialized
        // first so AllowOffline is not re-evaluated while files are deleted.
        Kernel.DataSourceService.DataSources.Where(ds => AllowOffline(ds)).ToList().ForEach(ds => ClearOfflineFile(ds));
      }
      finally
      {
        Kernel.UIService.HideWaitProgress();
      }
    }

    /// <summary>
    /// Deletes and recreates a data source's offline file. Returns true when there was nothing to
    /// delete or deletion succeeded, false when the file had to be queued for deletion at the next
    /// start-up. Messages go to report when given, otherwise to the log.
    /// </summary>
    public static bool ClearCache(BaseConnectionDataSource dataSource, Action<string> report = null)
    {
      if (dataSource == null)
        return true;
      LogManager.LogDebug(string.Format("Clear cache: {0} [{1}]", dataSource.Name, dataSource.DataSourceType), DebugLevel.Verbose);
      string filePath = OfflineManager.OfflineFileName(dataSource.OfflineEngine);
      if (!System.IO.File.Exists(filePath))
      {
        OfflineManager.LogOrReport(string.Format("ClearCache - File does not exist ({0})", filePath), report);
        return true;
      }
      // Two attempts are made; only IOException uses up an attempt, and any other exception is
      // logged and rethrown.
      int num = 2;
      bool flag = false;
      while (num > 0)
      {
        try
        {
          // Releasing the engine, then sleeping and forcing a collection with finalizers, lets
          // handles held by finalizable objects close before the delete; without this the file can
          // still be locked.
          dataSource.OfflineEngine.ReleaseResources();
          Thread.Sleep(100);
          GC.Collect();
          GC.WaitForPendingFinalizers();
          Thread.Sleep(100);
          dataSource.OfflineEngine.ClearOfflineFile(true);
          dataSource.OfflineEngine.ClearEngine();
          OfflineManager.LogOrReport("ClearCache - Offline file has been deleted, recreating new file", report);
          // The counter is zeroed before Initialize, so an IOException from recreating the file
          // ends the loop with flag already true and the method still returns true.
          num = 0;
          flag = true;
          dataSource.OfflineEngine.Initialize(true);
        }
        catch (IOException ex)
        {
          OfflineManager.LogOrReport(string.Format("ClearCache - {0}", filePath), report);
          OfflineManager.LogOrReport(ex, report);
          // After the second IOException num reaches 0 and the loop ends with flag false.
          --num;
        }
        catch (Exception ex)
        {
          OfflineManager.LogOrReport(string.Format("ClearCache - {0}", filePath), report);
          OfflineManager.LogOrReport(ex, report);
          throw;
        }
      }
      if (flag)
        return true;
      // The path is added to DeleteOnStartUp once; an existing entry returns false without saving
      // options again.
      if (Kernel.OptionService.Options.DeleteOnStartUp.Contains(filePath))
        return false;
      Kernel.OptionService.Options.DeleteOnStartUp.Add(filePath);
      Kernel.OptionService.SaveOptions(false);
      return false;
    }

    public static void ClearOfflineFile(BaseConnectionDataSource dataSource = null)
    {
      if (dataSource == null)
        dataSource = Kernel.ConnectionService.DataSource;
      if (!AllowOffline(dataSource))
        return;
      // Custom offline data sources are initialized but their storage is never deleted here.
      dataSource.OfflineEngine.Initialize(false);
      if (dataSource.IsCustomOffline)
        return;
      dataSource.OfflineEngine.ClearOfflineFile(true);
      dataSource.OfflineEngine.ClearEngine();
    }

    /// <summary>
    /// Drains the merge queue on the calling thread under a wait dialog; with quiteOnEmpty set,
    /// ProcessQueue returns once the queue has no items instead of waiting.
    /// </summary>
    public static void Close()
    {
      try
      {
        Kernel.UIService.ShowWaitProgress(MsgResources.SavingOfflineFile, 500);
        ProcessQueue(queue, true);
      }
      finally
      {
        Kernel.UIService.HideWaitProgress();
      }
    }

    /// <summary>
    /// Hashes the typed password and compares it with the stored hash string; nothing is written.
    /// </summary>
    public static bool CompareAndMigrateOfflinePassword(SecureString password)
    {
      string str1 = EncryptionManager.CreateHash(StringUtils.FromSecureString(password));
      string str2 = StringUtils.FromSecureString(Kernel.OptionService.Options.OfflinePassword);
      return str1 == str2;
    }

    /// <summary>
    /// Ordinal, case-insensitive; two nulls compare equal, while null and an empty string do not.
    /// </summary>
    public static bool CompareCacheID(string originalId, string currentId) => string.Equals(originalId, currentId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Null for a null data source; otherwise the engine's connection string.
    /// </summary>
    public static string ConnectionString(BaseConnectionDataSource dataSource) => dataSource?.OfflineEngine.ConnectionString;

    public static bool DiagnoseOfflineCache(BaseConnectionDataSource dataSource)
    {
      // Only SQLite and OpenMCDFv2 open a diagnostic dialog; any other engine type does nothing,
      // and the method returns true in every case.
      switch (OfflineManager.OfflineEngineType)
      {
        case OfflineEngineType.SQLite:
          OfflineManager.ShowDiagnoseSQLiteOfflineCache(dataSource, true);
          break;
        case OfflineEngineType.OpenMCDFv2:
          OfflineManager.ShowDiagnoseMCDFOfflineCache(dataSource);
          break;
      }
      return true;
    }

    public static DataSourceSettings GetDataSourceSettings(BaseConnectionDataSource dataSource)
    {
      // Null when there is no offline file, offline is not allowed, or the stored settings text is
      // empty.
      if (!OfflineManager.OfflineFileExists(dataSource.OfflineEngine))
        return null;
      if (!AllowOffline(dataSource))
        return null;
      using (DebugStopwatchManager.Create("OfflineManager.GetDataSourceSettings"))
      {
        dataSource.OfflineEngine.Initialize(false);
        string dataSourceSettings = dataSource.OfflineEngine.GetDataSourceSettings();
        if (string.IsNullOrEmpty(dataSourceSettings))
          return null;
        // A stored value that fails to deserialize is logged and replaced by default settings, so
        // callers get an object rather than null.
        try
        {
          return SerializationManager.LoadObjectFromString<DataSourceSettings>(dataSourceSettings);
        }
        catch (Exception ex)
        {
          LogManager.LogError(ex);
          return new DataSourceSettings();
        }
      }
    }

    /// <summary>
    /// Meta engines are keyed per data source and not per repository; the clone is given the
    /// default repository ID so the caller's data source keeps its own.
    /// </summary>
    public static BaseOfflineEngine GetMetaOfflineEngine(BaseConnectionDataSource dataSource)
    {
      dataSource = dataSource.Clone();
      dataSource.RepositoryID = RepositoryManager.DefaultRepositoryID.ToString();
      return OfflineManager.InternalGetOfflineEngine(dataSource, true);
    }

    /// <summary>
    /// Null for a null data source; the list comes straight from the engine.
    /// </summary>
    public static List<OfflineChange> GetOfflineEdits(BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return null;
      using (DebugStopwatchManager.Create("GetOfflineEdits"))
        return dataSource.OfflineEngine.GetOfflineEdits();
    }

    public static BaseOfflineEngine GetOfflineEngine(BaseConnectionDataSource dataSource) => OfflineManager.InternalGetOfflineEngine(dataSource);

    public static RepositoryEntity[] GetOfflineRepositories()
    {
      string reposFile = Kernel.FileService.RepositoriesFileName;
      // A missing repositories file yields an empty array rather than null.
      if (!System.IO.File.Exists(reposFile))
        return new RepositoryEntity[0];
      return (RepositoryEntity[]) SerializationManager.LoadObjectFromFile(reposFile, typeof (RepositoryEntity[]), true);
    }

    /// <summary>
    /// Filters the connections the connection service currently holds; no offline engine is
    /// involved.
    /// </summary>
    public static Connection[] GetSecureConnectionGroups() => Kernel.ConnectionService.Connections.Where(c => c.IsSecureGroup).ToArray();

    /// <summary>
    /// Returns true when already offline or after switching to offline, false when offline is
    /// unsupported, the server answers a ping, a two-factor prompt is required before going
    /// offline, or the user declines.
    /// </summary>
    public static bool GoOfflineFromException()
    {
      if (OfflineManager.IsOffline)
        return true;
      if (!OfflineManager.IsSupported || Kernel.ConnectionService.DataSource == null)
        return false;
      // A successful ping means the error was not a lost connection, so offline mode is not
      // offered.
      if (Kernel.ConnectionService.DataSource.SupportPingOnline && Kernel.ConnectionService.DataSource.PingOnline())
        return false;
      TwoFactorInfo resolvedTwoFactorInfo = Kernel.DataSourceService.DataSource.GetResolvedTwoFactorInfo();
      // When the resolved two-factor setting requires a prompt before going offline, this
      // automatic path does not switch and leaves it to the explicit GoOffline flow.
      if (resolvedTwoFactorInfo != null && resolvedTwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None && Kernel.DataSourceService.DataSourceSettings.PromptForTwoFactorBeforeGoingOffline)
        return false;
      if (!Kernel.UIService.ShowConfirmationMessage(MsgResources.UnableToConnectGoOffline, false, MessageBoxIcon.Question))
        return false;
      OfflineManager.GoOffline(Kernel.ConnectionService.DataSource);
      return true;
    }

    /// <summary>
    /// Null data source or engine gives false, as does an engine whose Exists is false.
    /// </summary>
    public static bool HasEngine(BaseConnectionDataSource dataSource) => dataSource?.OfflineEngine?.Exists == true;

    /// <summary>
    /// Loads repository and security info from the cache into SecurityManager and the engine.
    /// Returns false when no security info is stored or the cache has expired; an expired cache is
    /// deleted before returning. Custom offline data sources return true without loading anything.
    /// </summary>
    public static bool LoadSecurity(BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return false;
      if (dataSource.IsCustomOffline)
        return true;
      // The repository is loaded first; a failure there is only logged, so security still loads.
      OfflineManager.InternalLoadRepository(dataSource);
      SecurityInfo securityInfo = OfflineManager.InternalLoadSecurity(dataSource);
      if (securityInfo == null)
      {
        // The detailed dump below runs only at the Triple debug level.
        if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Triple))
          Kernel.ProfileService.LogDebug("Not offline security was found, return false");
        return false;
      }
      if (Kernel.OptionService.Options.IsDebugLevel(DebugLevel.Triple))
      {
        Kernel.ProfileService.LogDebug("Offline Security Info".IndentMessage());
        Kernel.ProfileService.LogDebug(">>>>>>>>>>>>>>>>>>>>>".IndentMessage());
        Kernel.ProfileService.LogDebug("CanAdd: {0}".IndentMessage(securityInfo.CanAdd));
        Kernel.ProfileService.LogDebug("CanDelete: {0}".IndentMessage(securityInfo.CanDelete));
        Kernel.ProfileService.LogDebug("CanEdit: {0}".IndentMessage(securityInfo.CanEdit));
        Kernel.ProfileService.LogDebug(">   GroupInfos:".IndentMessage());
        if (securityInfo.GroupInfos != null)
          securityInfo.GroupInfos.ForEach(v => Kernel.ProfileService.LogDebug("    {0}".IndentMessage(v)));
        Kernel.ProfileService.LogDebug("IsAdministrator: {0}".IndentMessage(securityInfo.IsAdministrator));
        Kernel.ProfileService.LogDebug("OfflineHash: {0}".IndentMessage(securityInfo.OfflineHash));
        Kernel.ProfileService.LogDebug("OfflineUser: {0}".IndentMessage(securityInfo.OfflineUser));
        Kernel.ProfileService.LogDebug(">   SecurityValues:".IndentMessage());
        if (!securityInfo.SecurityValues.IsNullOrEmpty())
          securityInfo.SecurityValues.ForEach(v => Kernel.ProfileService.LogDebug("    {0}".IndentMessage(v)));
        Kernel.ProfileService.LogDebug("UserInfoID: {0}".IndentMessage(securityInfo.UserInfoID));
        Kernel.ProfileService.LogDebug("UserOverrideString: {0}".IndentMessage(securityInfo.UserOverrideString));
        Kernel.ProfileService.LogDebug(">>>>>>>>>>>>>>>>>>>>>".IndentMessage());
      }
      if (dataSource.OfflineEngine != null)
      {
        // The engine keeps the offline user and hash so DoSave can write them back with the next
        // security info it stores.
        dataSource.OfflineEngine.OfflineHash = securityInfo.OfflineHash;
        dataSource.OfflineEngine.OfflineUserName = securityInfo.OfflineUser;
      }
      // Raised around SetOfflineSecurityInfo so that SetUserOverrides calls made during it return
      // early instead of replacing the cached overrides.
      OfflineManager.isLoadingSecurity = true;
      try
      {
        SecurityManager.SetOfflineSecurityInfo(securityInfo);
      }
      finally
      {
        OfflineManager.isLoadingSecurity = false;
      }
      if (dataSource.OfflineEngine != null)
      {
        // Expiry is checked after security has been applied; an expired cache is cleared and false
        // tells the caller it cannot be used.
        if (dataSource.OfflineEngine.IsExpired)
        {
          ClearOfflineFile(dataSource);
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Each Log* method writes an encrypted event file only when the current data source allows
    /// Synchronize; ProcessOfflineData later replays the files through LogManager.
    /// </summary>
    public static void LogConnectionClosed(LogConnectionClosedInfo logConnectionClosedInfo)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(logConnectionClosedInfo));
    }

    public static void LogConnectionInformation(Connection connection, string dataSourceID, string message)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      // The Information event has no dedicated info type, so a plain LogConnectionInfo is built
      // from the connection, data source ID and message.
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(LogConnectionInfoType.Information, connection, dataSourceID, message));
    }

    public static void LogConnectionOpened(LogConnectionOpenedInfo logConnectionOpenedInfo)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(logConnectionOpenedInfo));
    }

    public static void LogCredentialsSentToPlugin(LogCredentialsSentToPluginInfo logCredentialsSentToPluginInfo)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(logCredentialsSentToPluginInfo));
    }

    public static void LogMacroScriptToolExecution(LogMacroScriptToolExecutionInfo logMacroScriptToolExecutionInfo)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(logMacroScriptToolExecutionInfo));
    }

    public static void LogVPNClosed(LogVPNClosedInfo logVpnClosedInfo)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(logVpnClosedInfo));
    }

    public static void LogVPNOpened(LogVPNOpenedInfo logVpnOpenedInfo)
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      OfflineManager.SaveOfflineData(OfflineManager.ToOfflineData(logVpnOpenedInfo));
    }

    /// <summary>
    /// Queues copies of the connections for the background writer; a null data source means the
    /// current one. Custom offline data sources and data sources without offline permission are
    /// skipped.
    /// </summary>
    public static void Merge(Connection[] connections, BaseConnectionDataSource dataSource = null)
    {
      if (dataSource == null)
        dataSource = Kernel.ConnectionService.DataSource;
      if (dataSource.IsCustomOffline)
        return;
      if (!AllowOffline(dataSource))
        return;
      // The engine is initialized on the calling thread before queueing, so the consumer finds it
      // ready.
      dataSource.OfflineEngine.Initialize(false);
      // Copies are queued rather than the caller's objects, since SyncToOfflineFile disposes every
      // connection it writes.
      connections = connections.Select(c => c.Copy()).ToArray();
      OfflineManager.OfflineActionSync offlineActionSync = new OfflineManager.OfflineActionSync()
      {
        Connections = connections,
        DataSource = dataSource
      };
      OfflineManager.queue.Enqueue(offlineActionSync);
    }

    /// <summary>
    /// Single-connection form of the method above; a null connection is ignored and the copy is
    /// queued as a one-element array.
    /// </summary>
    public static void Merge(Connection connection, BaseConnectionDataSource dataSource = null)
    {
      if (connection == null)
        return;
      if (dataSource == null)
        dataSource = Kernel.ConnectionService.DataSource;
      if (dataSource.IsCustomOffline)
        return;
      if (!AllowOffline(dataSource))
        return;
      dataSource.OfflineEngine.Initialize(false);
      connection = connection.Copy();
      OfflineManager.OfflineActionSync offlineActionSync = new OfflineManager.OfflineActionSync()
      {
        Connections = new Connection[1]{ connection },
        DataSource = dataSource
      };
      OfflineManager.queue.Enqueue(offlineActionSync);
    }

    /// <summary>
    /// Existence is checked on the engine's file path.
    /// </summary>
    public static bool OfflineFileExists(BaseOfflineEngine offlineEngine) => System.IO.File.Exists(OfflineManager.OfflineFileName(offlineEngine));

    public static string OfflineFileName(BaseConnectionDataSource dataSource) => dataSource == null ? null : OfflineManager.OfflineFileName(dataSource.OfflineEngine);

    /// <summary>
    /// Returns 0 for a null data source or when offline is not allowed; otherwise the size of the
    /// engine's file.
    /// </summary>
    public static long OfflineFileSize(BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return 0;
      if (AllowOffline(dataSource))
        return FileUtils.GetFileSize(OfflineManager.OfflineFileName(dataSource.OfflineEngine));
      return 0;
    }

    /// <summary>
    /// True when the data source can be used offline right now: permission for Synchronize, and
    /// either custom offline availability or an existing, unexpired offline file.
    /// </summary>
    public static bool OfflineModeAvailable(BaseConnectionDataSource dataSource, bool acceptUnknownLastKnownOfflineMode = true, string repositoryID = null)
    {
      if (dataSource == null)
        return false;
      // A different repository ID is applied to a clone, so checking another repository never
      // changes the caller's data source.
      if (!string.IsNullOrEmpty(repositoryID) && dataSource.RepositoryID != repositoryID)
      {
        dataSource = dataSource.Clone();
        dataSource.RepositoryID = repositoryID;
      }
      if (!AllowOffline(dataSource, OfflineMode.Disabled | OfflineMode.Synchronize, acceptUnknownLastKnownOfflineMode))
        return false;
      // Custom offline data sources decide availability themselves, without any file check.
      if (dataSource.IsCustomOffline)
        return dataSource.IsCustomOfflineModeAvailable;
      return OfflineManager.OfflineFileExists(dataSource.OfflineEngine) && !dataSource.OfflineEngine.IsExpired;
    }

    /// <summary>
    /// Loads cached connections at start-up and gives the data source the cache's version and ID.
    /// Every early exit returns an empty array, never null.
    /// </summary>
    public static IEnumerable<Connection> PreloadConnections(BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return new Connection[0];
      if (!AllowOffline(dataSource))
        return new Connection[0];
      // Without an offline file the data source's cache ID and version are also reset; custom
      // offline data sources do not need a file.
      if (!OfflineManager.OfflineFileExists(dataSource.OfflineEngine) && !dataSource.IsCustomOffline)
      {
        OfflineManager.Clear(dataSource);
        return new Connection[0];
      }
      // With a file present only the engine is cleared, keeping the data source's cache identity
      // until the values read below replace it.
      OfflineManager.Clear(dataSource, false);
      // If offline security cannot be loaded, no connections are returned.
      if (!SecurityManager.LoadOfflineSecurity())
        return new Connection[0];
      dataSource.OfflineEngine.Initialize(false);
      // Version and cache ID are taken from the file so later syncs compare against what was
      // actually loaded.
      dataSource.ConnectionCacheVersion = dataSource.OfflineEngine.Version;
      dataSource.ConnectionCacheID = dataSource.OfflineEngine.CacheID.ToString();
      return dataSource.OfflineEngine.LoadConnectionsFromOfflineFile();
    }

    public static void ProcessOfflineData()
    {
      if (!AllowOffline(OfflineMode.Synchronize))
        return;
      // Files are replayed one at a time so a broken file cannot stop the others.
      foreach (string file in Kernel.FileService.GetOfflineDataFileNames())
      {
        try
        {
          OfflineManager.ProcessOfflineFile(file);
        }
        catch (Exception ex)
        {
          LogManager.LogDebug(ex);
          LogManager.LogDebug(string.Format("File: {0}", file));
          // A file that throws is deleted so it is not retried on every call.
          OfflineManager.DeleteOfflineFile(file);
        }
      }
    }

    /// <summary>
    /// Nothing happens for a null data source.
    /// </summary>
    public static void RemoveConnection(BaseConnectionDataSource dataSource, Connection connection) => dataSource?.OfflineEngine.Remove(connection);

    /// <summary>
    /// Clears the file without the forced flag ClearOfflineFile passes, then the engine; the data
    /// source's cache ID and version are not touched.
    /// </summary>
    public static void Reset(BaseConnectionDataSource dataSource)
    {
      dataSource.OfflineEngine.ClearOfflineFile(false);
      dataSource.OfflineEngine.ClearEngine();
    }

    /// <summary>
    /// Restores the engine to the snapshot taken at the start of SyncOfflineChanges: rolls back the
    /// listed edits if any, then puts back the version, private vault content and cache IDs, and
    /// user overrides with their hashes.
    /// </summary>
    public static void RevertChanges(BaseOfflineEngine offlineEngine, List<OfflineChange> changes, byte[] version, string privateConnections, string privateVaultCacheID, string privateVaultCacheIDOriginal, string userOverrides, string userOverridesHash, string userOverridesHashOriginal)
    {
      if (offlineEngine == null)
        return;
      if (changes != null)
        offlineEngine.RollbackChanges(changes);
      offlineEngine.SetVersion(version);
      offlineEngine.SetPrivateVault(privateConnections, privateVaultCacheID, privateVaultCacheIDOriginal);
      offlineEngine.SetUserOverrides(userOverrides, userOverridesHash, userOverridesHashOriginal);
    }

    public static void SaveOfflineRepositories(RepositoryEntity[] entities)
    {
      if (entities == null)
        entities = new RepositoryEntity[0];
      SerializationManager.SaveObjectToFile(Kernel.FileService.RepositoriesFileName, (object) entities);
    }

    public static void SaveRenameToOffline(BaseConnectionDataSource dataSource, Connection[] connections, string oldValue, string newValue)
    {
      if (dataSource == null)
        return;
      // ReplaceGroup runs once per connection inside the filter, and only connections for which it
      // returns true are synced; ToList makes sure it is not run a second time.
      List<Connection> list1 = ((IEnumerable<Connection>)connections).Where<Connection>((Func<Connection, bool>)(c => c.ReplaceGroup(oldValue, newValue))).ToList<Connection>();
      // One connection is synced directly; two or more share one engine batch that EndBatch closes
      // in the finally block even if a sync throws.
      switch (list1.Count)
      {
        case 0:
          break;
        case 1:
          OfflineManager.SyncWithOffline(list1[0], dataSource);
          break;
        default:
          dataSource.OfflineEngine.BeginBatch();
          try
          {
            list1.ForEach((Action<Connection>) (c => OfflineManager.SyncWithOffline(c, dataSource)));
            break;
          }
          finally
          {
            dataSource.OfflineEngine.EndBatch();
          }
      }
    }

    /// <summary>
    /// Stores the hash of a new offline password in the cached security info; nothing happens when
    /// there is no engine or no stored security info.
    /// </summary>
    public static void SetOfflinePasswordHash(SecureString password)
    {
      BaseOfflineEngine currentOfflineEngine = OfflineManager.CurrentOfflineEngine;
      if (currentOfflineEngine == null)
        return;
      SecurityInfo securityInfoObject = OfflineManager.CurrentOfflineEngine.SecurityInfoObject;
      if (securityInfoObject == null)
        return;
      string str = EncryptionManager.CreateHash(StringUtils.FromSecureString(password));
      securityInfoObject.OfflineHash = str;
      // The object is assigned back to the property so the engine's setter receives the changed
      // value.
      currentOfflineEngine.SecurityInfoObject = securityInfoObject;
    }

    /// <summary>
    /// Stores private vault content in the cache when the current data source allows Overwrite.
    /// </summary>
    public static void SetPrivateConnections(string content, string cacheId)
    {
      BaseConnectionDataSource dataSource = Kernel.ConnectionService.DataSource;
      if (dataSource == null)
        return;
      if (AllowOffline(OfflineMode.Overwrite))
      {
        dataSource.OfflineEngine.PrivateConnections = content;
        // Offline, only the current cache ID changes to a new GUID and the original stays as it
        // was; the mismatch is what SyncOfflinePrivateVaultChanges reads later as an offline
        // change.
        if (OfflineManager.IsOffline)
        {
          dataSource.OfflineEngine.PrivateConnectionCacheID = Guid.NewGuid().ToString();
        }
        else
        {
          // Online, current and original are both set to the server's cache ID, so no offline
          // change is recorded.
          dataSource.OfflineEngine.PrivateConnectionCacheID = cacheId;
          dataSource.OfflineEngine.PrivateConnectionCacheIDOriginal = cacheId;
        }
      }
    }

    /// <summary>
    /// Stores user override content in the cache, keeping hash and original hash as a pair: offline
    /// only the current hash changes, online both do, so a difference between them marks an offline
    /// edit.
    /// </summary>
    public static void SetUserOverrides(string content)
    {
      // Ignored while LoadSecurity applies security info.
      if (OfflineManager.isLoadingSecurity)
        return;
      BaseOfflineEngine currentOfflineEngine = OfflineManager.CurrentOfflineEngine;
      if (currentOfflineEngine == null)
        return;
      // Online with unsynced offline user settings still present, the cached value is kept so
      // SyncOfflineUserOverrideChanges can still see the offline edit.
      if (!OfflineManager.IsOffline && currentOfflineEngine.HasOfflineUserSpecificSettingsChanges)
        return;
      if (AllowOffline(OfflineMode.Overwrite))
      {
        currentOfflineEngine.UserOverrides = content;
        // Empty content stores an empty hash instead of hashing the empty string.
        if (string.IsNullOrEmpty(content))
        {
          currentOfflineEngine.UserOverridesHash = string.Empty;
          if (OfflineManager.IsOffline)
            return;
          currentOfflineEngine.UserOverridesHashOriginal = string.Empty;
        }
        else
        {
          // The hash is the decimal string of GetHashCode32, the same form
          // SyncOfflineUserOverrideChanges computes for the online value.
          string str = StringUtils.GetHashCode32(content).ToString();
          currentOfflineEngine.UserOverridesHash = str;
          if (OfflineManager.IsOffline)
            return;
          currentOfflineEngine.UserOverridesHashOriginal = str;
        }
      }
    }

    /// <summary>
    /// Records a connection edit made while offline; it does nothing while online or when offline
    /// is not allowed for the data source.
    /// </summary>
    public static void SyncWithOffline(Connection connection, BaseConnectionDataSource dataSource)
    {
      if (connection == null || dataSource == null || !OfflineManager.IsOffline || !OfflineManager.AllowOffline(dataSource))
        return;
      // Custom offline data sources save the connection themselves.
      if (dataSource.IsCustomOffline)
      {
        dataSource.SaveConnection(connection);
      }
      else
      {
        Connection copy = connection.Copy();
        dataSource.OfflineEngine.Initialize(false);
        // An offline action is passed only when the copy says it should be serialized; otherwise
        // null is passed.
        OfflineAction? offlineAction = !copy.ShouldSerializeOfflineAction() ? new OfflineAction?() : new OfflineAction?(copy.OfflineAction);
        // Original data is read before AddOrUpdate, so the engine keeps the pre-edit state that
        // ProcessRejects restores from.
        string originalData = dataSource.OfflineEngine.GetOriginalData(copy);
        dataSource.OfflineEngine.AddOrUpdate(copy, offlineAction, originalData);
      }
    }

    /// <summary>
    /// Nothing happens without a current engine; otherwise the engine refreshes its stored data
    /// source settings.
    /// </summary>
    public static void UpdateCurrentOfflineDatasourceSettings()
    {
      BaseOfflineEngine currentOfflineEngine = OfflineManager.CurrentOfflineEngine;
      if (currentOfflineEngine == null)
        return;
      currentOfflineEngine.UpdateDataSourceSettings();
    }

    /// <summary>
    /// With a report callback the message goes there and nothing is logged; otherwise the exception
    /// is logged silently. A null exception is ignored.
    /// </summary>
    internal static void LogOrReport(Exception ex, Action<string> report = null)
    {
      if (ex == null)
        return;
      if (report == null)
      {
        LogManager.LogSilentError(ex);
      }
      else
      {
        report(ex.Message);
      }
    }

    /// <summary>
    /// Same choice for text: report when given, info log otherwise; null or empty text is ignored.
    /// </summary>
    internal static void LogOrReport(string value, Action<string> report = null)
    {
      if (string.IsNullOrEmpty(value))
        return;
      if (report == null)
      {
        LogManager.LogInfo(value);
      }
      else
      {
        report(value);
      }
    }

    internal static string OfflineFileName(BaseOfflineEngine offlineEngine) => offlineEngine.OfflineFileName;

    /// <summary>
    /// Read-modify-write of the serialized settings stored under the "DataSourceSetting" property;
    /// only the security provider name changes.
    /// </summary>
    internal static void SetSecurityProvider(BaseConnectionDataSource dataSource, string securityProviderName)
    {
      BaseOfflineEngine offlineEngine = GetOfflineEngine(dataSource);
      DataSourceSettings dataSourceSettings = SerializationManager.LoadObjectFromString<DataSourceSettings>(offlineEngine.GetDataSourceSettings());
      dataSourceSettings.SecurityProviderName = securityProviderName;
      offlineEngine.SetProperty("DataSourceSetting", SerializationManager.SaveObjectToString(dataSourceSettings));
    }

    private static void DeleteOfflineFile(string file) => System.IO.File.Delete(file);

    /// <summary>
    /// Runs on a pool thread queued by Save. Every stage first checks that the data source is still
    /// current, so a save started before a data source switch stops early. All writes share one
    /// engine batch, closed in finally on every return.
    /// </summary>
    private static void DoSave(Object item)
    {
        BaseConnectionDataSource dataSource = item as BaseConnectionDataSource;
        // Anything other than a data source passed as the work item is ignored.
        if (dataSource == null)
          return;
        if (!OfflineManager.AllowOffline(dataSource))
        {
          return;
        }
        using (DebugStopwatchManager.Create("OfflineManager.SaveMeta"))
        {
          if (OfflineManager.KickOutNotCurrent(dataSource))
            return;
          dataSource.OfflineEngine.Initialize(false);
          try
          {
            dataSource.OfflineEngine.BeginBatch();
            using (DebugStopwatchManager.Create("SaveSecurityInfo"))
            {
              if (OfflineManager.KickOutNotCurrent(dataSource))
                return;
              // The stored security info starts from SecurityManager's current values; the offline
              // user and hash come from the engine, or from the previously stored info when the
              // engine has none, so a save does not lose the offline password check.
              SecurityInfo newValue = SecurityManager.GetOfflineSecurityInfo();
              SecurityInfo securityInfo = dataSource.OfflineEngine.SecurityInfoObject ?? new SecurityInfo();
              newValue.OfflineUser = dataSource.OfflineEngine.OfflineUserName ?? securityInfo.OfflineUser;
              newValue.OfflineHash = dataSource.OfflineEngine.OfflineHash ?? securityInfo.OfflineHash;
              dataSource.OfflineEngine.SecurityInfoObject = newValue;
            }
            using (DebugStopwatchManager.Create("Repository"))
            {
              if (OfflineManager.KickOutNotCurrent(dataSource))
                return;
              // The repository is stored as a serialized string; InternalLoadRepository reads it
              // back in the same form.
              dataSource.OfflineEngine.Repository = SerializationManager.SaveObjectToString((object) dataSource.Repository);
            }
            using (DebugStopwatchManager.Create("Expiration"))
            {
              if (OfflineManager.KickOutNotCurrent(dataSource))
                return;
              int offlineModeExpiration = Kernel.ConnectionService.DataSourceSettings.OfflineModeExpiration;
              // An expiration below 1 day means one year; for example 30 expires thirty days from
              // now, while 0 or -5 expires one year from now.
              DateTime expiration = offlineModeExpiration < 1 ? DateTime.Now.AddYears(1) : DateTime.Now.AddDays(offlineModeExpiration);
              // The cache ID and version stored are the data source's current values, which
              // UpdateOffline checks and converts.
              OfflineManager.UpdateOffline(dataSource, dataSource.ConnectionCacheID, dataSource.ConnectionCacheVersion, expiration);
            }
            if (OfflineManager.KickOutNotCurrent(dataSource))
              return;
            using (DebugStopwatchManager.Create("DataSourceSettings"))
              OfflineManager.UpdateCurrentOfflineDatasourceSettings();
            // The event is read into a local before testing for null, so a handler removed between
            // the test and the call cannot cause a null call.
            OfflineManager.OfflineSaveEventHandler saving = OfflineManager.Saving;
            if (saving == null)
              return;
            saving(dataSource);
          }
          finally
          {
            dataSource.OfflineEngine.EndBatch();
          }
        }
    }

    /// <summary>
    /// Rebuilds the connection as it was before the offline edit from the engine's stored original
    /// data; null when either argument is null or nothing was stored.
    /// </summary>
    private static Connection GetOriginalConnection(Connection connection, BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return null;
      if (connection == null)
        return null;
      string originalData = dataSource.OfflineEngine.GetOriginalData(connection);
      if (string.IsNullOrEmpty(originalData))
        return null;
      DatabaseConnectionInformation connectionInformation = new DatabaseConnectionInformation()
      {
        Data = originalData
      };
      connectionInformation.DeserializeData(false);
      return connectionInformation.Connection;
    }

    /// <summary>
    /// Runs after three wrong offline passwords: resets the data source's cache version to
    /// MinVersion and its cache ID to null, unloads and clears the engine, then logs off.
    /// </summary>
    private static void GoDisconnected()
    {
      BaseOfflineEngine currentOfflineEngine = OfflineManager.CurrentOfflineEngine;
      if (currentOfflineEngine == null)
        return;
      if (currentOfflineEngine.DataSource != null)
      {
        currentOfflineEngine.DataSource.ConnectionCacheVersion = BaseConnectionDataSource.MinVersion;
        currentOfflineEngine.DataSource.ConnectionCacheID = null;
      }
      currentOfflineEngine.OfflineUnloaded();
      OfflineManager.Clear();
      Kernel.ConnectionService.Logoff();
    }

    /// <summary>
    /// Returns the cached engine for the key or builds a new one of the configured type. The engine
    /// type is fixed when an engine is first created; changing the option later does not replace
    /// cached engines.
    /// </summary>
    private static BaseOfflineEngine InternalGetOfflineEngine(BaseConnectionDataSource dataSource, bool metaEngine = false)
    {
      if (dataSource == null)
        return (BaseOfflineEngine) null;
      lock (OfflineManager.engineMappingsLock)
      {
        BaseOfflineEngine offlineEngine;
        // Example: data source ID d with repository "ABC" gives "d_abc", while the meta engine for
        // d gives "d__META", so the two never collide.
        string str = string.Format("{0}_{1}", dataSource.ID, metaEngine ? "_META" : dataSource.RepositoryID.ToLower());
        if (OfflineManager.engineMappings.ContainsKey(str))
        {
          offlineEngine = (BaseOfflineEngine) OfflineManager.engineMappings[str];
          // A reused engine is rebound to the caller's data source instance, except a meta engine
          // that already has one.
          if (offlineEngine.DataSource != dataSource && (!metaEngine || offlineEngine.DataSource == null))
            offlineEngine.DataSource = dataSource;
          return offlineEngine;
        }
        BaseOfflineEngine baseOfflineEngine = OfflineManager.GetOfflineEngine(dataSource, OfflineManager.OfflineEngineType);
        baseOfflineEngine.IsMeta = metaEngine;
        OfflineManager.engineMappings.Add(str, baseOfflineEngine);
        return baseOfflineEngine;
      }
    }

    /// <summary>
    /// A repository string that fails to deserialize is logged and the data source's repository is
    /// left unchanged.
    /// </summary>
    private static void InternalLoadRepository(BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return;
      try
      {
        RepositoryEntity repositoryEntity = SerializationManager.LoadObjectFromString<RepositoryEntity>(dataSource.OfflineEngine.Repository);
        dataSource.Repository = repositoryEntity;
      }
      catch (Exception ex)
      {
        LogManager.LogDebug(ex);
      }
    }

    /// <summary>
    /// Reading the stored security info may throw; the error is logged and treated as no security
    /// info.
    /// </summary>
    private static SecurityInfo InternalLoadSecurity(BaseConnectionDataSource dataSource)
    {
      if (dataSource == null)
        return (SecurityInfo) null;
      try
      {
        return dataSource.OfflineEngine.SecurityInfoObject;
      }
      catch (Exception ex)
      {
        LogManager.LogDebug(ex);
        return (SecurityInfo) null;
      }
    }

    /// <summary>
    /// Returns true, and logs at Verbose level, when the data source is no longer the current one.
    /// </summary>
    private static bool KickOutNotCurrent(BaseConnectionDataSource dataSource)
    {
      if (dataSource == Kernel.ConnectionService.DataSource)
        return false;
      LogManager.LogDebug("Offline.DoSave is kicking out, datasource not current".IndentMessage(), DebugLevel.Verbose);
      return true;
    }

    /// <summary>
    /// Retries ProcessQueue after any exception so one failing merge does not stop the consumer; a
    /// normal return, which happens once the queue is stopped, ends the loop. The thread runs at
    /// lowest priority so merges do not compete with the UI.
    /// </summary>
    private static void MergeThread(object arg)
    {
      bool flag = false;
      while (!flag)
      {
        try
        {
          Thread.CurrentThread.Priority = ThreadPriority.Lowest;
          OfflineManager.ProcessQueue(arg as BlockingQueue<OfflineManager.OfflineActionSync>);
          flag = true;
        }
        catch (Exception ex) 
        { 
          LogManager.LogDebug(ex); 
        }
      }
    }

    /// <summary>
    /// Applies accepted offline edits to the live data source and returns how many failed; failures
    /// are logged, not thrown.
    /// </summary>
    private static int ProcessAccepts(IEnumerable<OfflineChange> changes)
    {
      int errorCount = 0;
      if (changes == null)
        return 0;
      BaseOfflineEngine offlineEngine = OfflineManager.CurrentOfflineEngine;
      if (offlineEngine == null)
        return 0;
      // Only changes with Accept set to true are applied. Order: items of type Group first, then
      // non-group-type items before group types, then deletes, adds and updates, then by group
      // path; so a group add at "A" runs before any plain connection, and among plain connections
      // deletes run before adds.
      changes = ((IEnumerable<OfflineChange>) changes.Where<OfflineChange>((Func<OfflineChange, bool>) (s =>
      {
        bool? nullable = s.Accept;
        if (nullable.HasValue)
        {
          nullable = s.Accept;
          return nullable.Value;
        }
        return false;
      })).OrderByDescending<OfflineChange, bool>((Func<OfflineChange, bool>) (c => c.Offline.ConnectionType == ConnectionType.Group)).ThenBy<OfflineChange, bool>((Func<OfflineChange, bool>) (c => ConnectionDefinitionManager.IsGroupType(c.Offline, true))).ThenBy<OfflineChange, int>((Func<OfflineChange, int>) (c => c.Offline.OfflineAction == OfflineAction.Delete ? 0 : (c.Offline.OfflineAction == OfflineAction.Add ? 1 : 2))).ThenBy<OfflineChange, string>((Func<OfflineChange, string>) (c => c.Offline.Group))).ToList<OfflineChange>();
      changes.ForEach((Action<OfflineChange>) (s =>
      {
        Connection offline = s.Offline;
        try
        {
          switch (offline.OfflineAction)
          {
            case OfflineAction.Delete:
              Kernel.ConnectionService.DeleteConnection(offlineEngine.DataSource, offline, ConnectionDataSourceDestination.Current);
              break;
            case OfflineAction.Add:
              Kernel.ConnectionService.AddConnection(offlineEngine.DataSource, offline);
              break;
            case OfflineAction.Update:
              Kernel.ConnectionService.SaveConnection(offlineEngine.DataSource, offline, connectionDataSourceDestination: ConnectionDataSourceDestination.Current);
              break;
          }
        }
        catch (Exception ex)
        {
          // Each failure is counted and logged with the connection's ID, action and name, and the
          // loop continues with the next change.
          int num = errorCount;
          errorCount = num + 1;
          LogManager.LogInfo(string.Format("Accept - Offline sync failed for Path\\Name \"{2}\" - ID \"{0}\" - Action \"{1}\"", offline.ID, offline.OfflineAction, offline));
          LogManager.LogSilentError(ex);
        }
      }));
      return errorCount;
    }

    /// <summary>
    /// Replays one encrypted event file to the log by its type and then deletes it. A file that
    /// decrypts to null returns before the delete, so it stays and is read again on the next call.
    /// </summary>
    private static void ProcessOfflineFile(string file)
    {
      OfflineData offlineData = EncryptionManager.LoadObjectFromEncryptedFile<OfflineData>(file);
      if (offlineData == null)
        return;
      switch (offlineData.LogType)
      {
        case LogConnectionInfoType.ConnectionOpened:
          LogManager.LogConnectionOpened(OfflineManager.ToLogConnectionOpenedInfo(offlineData));
          break;
        case LogConnectionInfoType.ConnectionClosed:
          LogManager.LogConnectionClosed(OfflineManager.ToLogConnectionClosedInfo(offlineData));
          break;
        case LogConnectionInfoType.VPNOpened:
          LogManager.LogVPNOpened(OfflineManager.ToLogVPNOpenedInfo(offlineData));
          break;
        case LogConnectionInfoType.VPNClosed:
          LogManager.LogVPNClosed(OfflineManager.ToLogVPNClosedInfo(offlineData));
          break;
        case LogConnectionInfoType.ScriptMacroToolExecution:
          LogManager.LogMacroScriptToolExecution(OfflineManager.ToLogMacroScriptToolExecutionInfo(offlineData));
          break;
        case LogConnectionInfoType.CredentialsSentToPlugin:
          // Credential and information events are replayed straight from the stored connection and
          // message, without building an info object.
          LogManager.LogCredentialsSentToPlugin(offlineData.Connection);
          break;
        case LogConnectionInfoType.Information:
          LogManager.LogConnectionInformation(offlineData.Connection, offlineData.Message);
          break;
      }
      OfflineManager.DeleteOfflineFile(file);
    }

    /// <summary>
    /// Collects queued merges until the queue has been empty for about 10 ms, then writes them
    /// grouped by data source ID. Runs until the queue is stopped, or with quiteOnEmpty until it
    /// finds the queue empty.
    /// </summary>
    private static void ProcessQueue(BlockingQueue<OfflineManager.OfflineActionSync> q, bool quiteOnEmpty = false)
    {
      if (q == null)
        return;
      List<OfflineManager.OfflineActionSync> list = new List<OfflineManager.OfflineActionSync>();
      while (!q.IsStopped)
      {
        // The flush happens only with collected items and an empty queue; any item that arrives
        // during the 10 ms pause is added and collection goes on.
        if (list.Count > 0 && !q.HasItems)
        {
          Thread.Sleep(10);
          if (q.HasItems)
          {
            list.Add(q.Dequeue());
            continue;
          }
          // Entries without connections or without a data source are dropped before grouping, so
          // SyncToOfflineFile always receives groups with a data source.
          List<IGrouping<Guid, OfflineManager.OfflineActionSync>> groups = list.Where<OfflineManager.OfflineActionSync>((Func<OfflineManager.OfflineActionSync, bool>) (i => i != null && !i.Connections.IsNullOrEmpty<Connection>() && i.DataSource != null)).GroupBy<OfflineManager.OfflineActionSync, Guid>((Func<OfflineManager.OfflineActionSync, Guid>) (a => a.DataSource.ID)).ToList<IGrouping<Guid, OfflineManager.OfflineActionSync>>();
          // With DisableOfflineMultiThread the writes go through ThreadManager.Invoke instead of
          // running on this thread.
          if (Kernel.OptionService.Options.DisableOfflineMultiThread)
            ThreadManager.Invoke((Action) (() => groups.ForEach(new Action<IGrouping<Guid, OfflineManager.OfflineActionSync>>(OfflineManager.SyncToOfflineFile))), true, false);
          else
            groups.ForEach(new Action<IGrouping<Guid, OfflineManager.OfflineActionSync>>(OfflineManager.SyncToOfflineFile));
          list.Clear();
        }
        // Checked before Dequeue so Close can return once nothing is left.
        if (quiteOnEmpty && !q.HasItems)
          break;
        list.Add(q.Dequeue());
      }
    }

    /// <summary>
    /// Undoes rejected offline edits; a change with Accept unset counts as rejected. Same ordering
    /// and error counting as ProcessAccepts.
    /// </summary>
    private static int ProcessRejects(IEnumerable<OfflineChange> changes)
    {
      int errorCount = 0;
      if (changes == null)
        return 0;
      BaseOfflineEngine offlineEngine = OfflineManager.CurrentOfflineEngine;
      if (offlineEngine == null)
        return 0;
      ((IEnumerable<OfflineChange>) changes.ToList<OfflineChange>().Where<OfflineChange>((Func<OfflineChange, bool>) (s => !s.Accept.HasValue || !s.Accept.Value)).OrderByDescending<OfflineChange, bool>((Func<OfflineChange, bool>) (c => c.Offline.ConnectionType == ConnectionType.Group)).ThenBy<OfflineChange, bool>((Func<OfflineChange, bool>) (c => ConnectionDefinitionManager.IsGroupType(c.Offline, true))).ThenBy<OfflineChange, int>((Func<OfflineChange, int>) (c => c.Offline.OfflineAction == OfflineAction.Delete ? 0 : (c.Offline.OfflineAction == OfflineAction.Add ? 1 : 2))).ThenBy<OfflineChange, string>((Func<OfflineChange, string>) (c => c.Offline.Group))).ToList<OfflineChange>().ForEach((Action<OfflineChange>) (s =>
      {
        Connection offline = s.Offline;
        try
        {
          switch (offline.OfflineAction)
          {
            case OfflineAction.Delete:
              // A rejected delete or update restores the pre-edit connection from the engine's
              // original data.
              Kernel.ConnectionService.DoMergeConnections(offlineEngine.DataSource, new Connection[1]
              {
                OfflineManager.GetOriginalConnection(offline, offlineEngine.DataSource)
              }, true);
              break;
            case OfflineAction.Add:
              // A rejected add removes the connection both from the loaded list and from the
              // offline engine.
              Kernel.ConnectionService.RemoveConnectionByID(offline.ID);
              offlineEngine.Remove(offline);
              break;
            case OfflineAction.Update:
              Kernel.ConnectionService.DoMergeConnections(offlineEngine.DataSource, new Connection[1]
              {
                OfflineManager.GetOriginalConnection(offline, offlineEngine.DataSource)
              }, true);
              break;
          }
        }
        catch (Exception ex)
        {
          int num = errorCount;
          errorCount = num + 1;
          LogManager.LogInfo(string.Format("Rejects - Offline sync failed for Path\\Name \"{2}\" - ID \"{0}\" - Action \"{1}\"", offline.ID, offline.OfflineAction, offline));
          LogManager.LogSilentError(ex);
        }
      }));
      return errorCount;
    }

    /// <summary>
    /// Writes one event as an encrypted file in the offline data directory, creating the directory
    /// when missing; a null event writes nothing.
    /// </summary>
    private static void SaveOfflineData(OfflineData offlineData)
    {
      if (offlineData == null)
        return;
      // The name is the sortable timestamp with colons made hyphens, then the counter with at
      // least four digits and the ".off" extension; counter 7 gives "_0007.off" and 12345 gives
      // "_12345.off".
      string str = string.Format("{0}_{1:0000}{2}", (object) DateTime.Now.ToString("s").Replace(":", "-"), (object) OfflineManager.offlineOperationCounter, (object) ".off");
      string file = System.IO.Path.Combine(Kernel.FileService.OfflineDataDirectory, str);
      ++OfflineManager.offlineOperationCounter;
      if (!Directory.Exists(Kernel.FileService.OfflineDataDirectory))
        Directory.CreateDirectory(Kernel.FileService.OfflineDataDirectory);
      // The file name itself is passed to the encryption call as well.
      EncryptionManager.SaveObjectToEncryptedFile(file, (object) offlineData, System.IO.Path.GetFileName(file));
    }

    /// <summary>
    /// Copies dates from a stored event to a log info, skipping those equal to MinValue; a null end
    /// date still compares unequal to MinValue and so is copied as null.
    /// </summary>
    private static void SyncDates(OfflineData offlineData, LogConnectionInfo result)
    {
      DateTime? endDateTime = offlineData.EndDateTime;
      DateTime dateTime = DateTime.MinValue;
      if (endDateTime != dateTime)
        result.EndDateTime = offlineData.EndDateTime;
      endDateTime = offlineData.EndDateTimeUtc;
      dateTime = DateTime.MinValue;
      if (endDateTime != dateTime)
        result.EndDateTimeUtc = offlineData.EndDateTimeUtc;
      if (offlineData.StartDateTime != DateTime.MinValue)
        result.StartDateTime = offlineData.StartDateTime;
      if (!(offlineData.StartDateTimeUtc != DateTime.MinValue))
        return;
      result.StartDateTimeUtc = offlineData.StartDateTimeUtc;
    }

    /// <summary>
    /// The reverse copy: start dates are skipped when MinValue, end dates only when they have a
    /// value.
    /// </summary>
    private static void SyncDates(LogConnectionInfo info, OfflineData result)
    {
      if (info.StartDateTime != DateTime.MinValue)
        result.StartDateTime = info.StartDateTime;
      if (info.StartDateTimeUtc != DateTime.MinValue)
        result.StartDateTimeUtc = info.StartDateTimeUtc;
      if (info.EndDateTime.HasValue)
        result.EndDateTime = new DateTime?(info.EndDateTime.Value);
      if (!info.EndDateTimeUtc.HasValue)
        return;
      result.EndDateTimeUtc = new DateTime?(info.EndDateTimeUtc.Value);
    }

    /// <summary>
    /// Pushes offline private vault content to the server when it changed offline. Equal original
    /// and current cache IDs mean no offline change. If the server's ID also differs from the
    /// original, both sides changed and the user chooses; otherwise the offline content is saved
    /// without asking.
    /// </summary>
    private static void SyncOfflinePrivateVaultChanges(string rollbackPrivateVaultCacheIDOriginal, string rollbackPrivateVaultCacheID, string rollbackPrivateConnections)
    {
      if (OfflineManager.CompareCacheID(rollbackPrivateVaultCacheIDOriginal, rollbackPrivateVaultCacheID))
        return;
      string privateConnectionCacheId = Kernel.PrivateConnectionService.GetPrivateConnectionCacheID();
      bool flag = true;
      if (!OfflineManager.CompareCacheID(privateConnectionCacheId, rollbackPrivateVaultCacheIDOriginal))
        flag = Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.YouHavePrivateVaultChangesInBothOfflineAndOnlineWouldYouLikeToOverrideYourOnlineChangesWithTheOfflineChanges) == DialogResult.Yes;
      if (!flag)
        return;
      Kernel.PrivateConnectionService.SaveConnectionContent(rollbackPrivateConnections);
    }

    /// <summary>
    /// Same decision for user overrides, comparing hashes. The server's overrides are hashed the
    /// same way SetUserOverrides hashes, with null for empty content. The chosen side is stored in
    /// the engine with current and original hash equal, which marks the change as synced.
    /// </summary>
    private static void SyncOfflineUserOverrideChanges(
      BaseOfflineEngine offlineEngine,
      string rollbackUserOverridesHashOriginal,
      string rollbackUserOverridesHash,
      string rollbackUserOverrides)
    {
      if (OfflineManager.CompareCacheID(rollbackUserOverridesHashOriginal, rollbackUserOverridesHash))
        return;
      UserEntity user = offlineEngine.DataSource.Security.GetUser();
      string str1 = offlineEngine.DataSource.Security.GetUser(user.UserSecurity.ID)?.UserAccount.ConnectionOverrides;
      string str2 = string.IsNullOrEmpty(str1) ? (string) null : StringUtils.GetHashCode32(str1).ToString();
      bool flag = true;
      if (!OfflineManager.CompareCacheID(str2, rollbackUserOverridesHashOriginal))
        flag = Kernel.UIService.ShowYesNoQuestionMessage(MsgResources.YouHaveUserOverridesChangesInBothOfflineAndOnlineWouldYouLikeToOverrideYourOnlineChangesWithTheOfflineChanges) == DialogResult.Yes;
      Kernel.ConnectionOverrideService.ConnectionUserOverridesSaverString = flag ? rollbackUserOverrides : str1;
      // Only when the offline version wins are the overrides saved back to the data source;
      // otherwise the engine takes the online value and hash.
      if (flag)
      {
        offlineEngine.SetUserOverrides(rollbackUserOverrides, rollbackUserOverridesHash, rollbackUserOverridesHash);
        offlineEngine.DataSource.SaveConnectionOverrides(Kernel.ConnectionOverrideService.ConnectionUserOverridesSaverString);
      }
      else
        offlineEngine.SetUserOverrides(str1, str2, str2);
    }

    /// <summary>
    /// Writes one group of queued merges, all for the same data source ID, in a single batch and
    /// then saves. The first action's data source instance is used for the whole group.
    /// </summary>
    private static void SyncToOfflineFile(IEnumerable<OfflineManager.OfflineActionSync> actions)
    {
      if (actions == null)
        return;
      using (DebugStopwatch child = DebugStopwatchManager.Create("Sync to Offline"))
      {
        // Materialized once because actions is enumerated several times below.
        actions = ((IEnumerable<OfflineManager.OfflineActionSync>) actions).ToArray<OfflineManager.OfflineActionSync>();
        BaseConnectionDataSource dataSource = ((IEnumerable<OfflineManager.OfflineActionSync>) actions).First<OfflineManager.OfflineActionSync>().DataSource;
        BaseOfflineEngine offlineEngine = dataSource.OfflineEngine;
        offlineEngine.Initialize(false);
        List<Connection> list1 = ((IEnumerable<OfflineManager.OfflineActionSync>) actions).SelectMany<OfflineManager.OfflineActionSync, Connection>((Func<OfflineManager.OfflineActionSync, IEnumerable<Connection>>) (t => (IEnumerable<Connection>) t.Connections)).ToList<Connection>();
        // Non-group connections flagged for removal are removed; everything else, including groups
        // flagged for removal, is added.
        List<Connection> list2 = list1.Where<Connection>((Func<Connection, bool>) (c => c.IntelligentCacheAction == IntelligentCacheAction.Remove && c.ConnectionType != ConnectionType.Group)).ToList<Connection>();
        List<Connection> list3 = list1.Except<Connection>((IEnumerable<Connection>) list2).ToList<Connection>();
        try
        {
          offlineEngine.BeginBatch();
          list2.ForEach((Action<Connection>) (c => offlineEngine.Remove(c)));
          offlineEngine.Add((IEnumerable<Connection>) list3);
        }
        finally
        {
          // EndBatch and SaveConnections run even when a remove or add throws.
          offlineEngine.EndBatch();
          offlineEngine.SaveConnections();
        }
        BusinessManager.ProfilerService.LogDebug(string.Format("Add: {0} Remove: {1}", list3.Count, list2.Count).IndentMessage(), ProfilerLevel.Triple);
        child.Count = list3.Count;
        // The queued connections are copies made by Merge, so disposing them does not affect the
        // caller's objects.
        list1.ForEach((Action<Connection>) (c => c.Dispose()));
      }
    }

    private static LogConnectionClosedInfo ToLogConnectionClosedInfo(OfflineData offlineData)
    {
      // HandleException is switched off on each replayed info object built below.
      LogConnectionClosedInfo logConnectionClosedInfo = new LogConnectionClosedInfo(offlineData.ResultID, offlineData.DataSourceID, offlineData.RepositoryID, offlineData.Connection, offlineData.ClosePrompt, false, offlineData.ActiveTime);
      OfflineManager.SyncDates(offlineData, (LogConnectionInfo) logConnectionClosedInfo);
      if (offlineData.ActiveTime.HasValue)
        logConnectionClosedInfo.ActiveTime = new int?(offlineData.ActiveTime.Value);
      logConnectionClosedInfo.HandleException = false;
      return logConnectionClosedInfo;
    }

    private static LogConnectionOpenedInfo ToLogConnectionOpenedInfo(OfflineData offlineData)
    {
      // The host user name is empty when the stored event has no connection; the result ID is
      // passed as the Guid form.
      LogConnectionOpenedInfo connectionOpenedInfo = new LogConnectionOpenedInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID, offlineData.Message, (object) offlineData.Connection == null ? string.Empty : offlineData.Connection.HostUserName, offlineData.ResultIDAsGuid, "");
      if (!string.IsNullOrEmpty(offlineData.Prompt))
        connectionOpenedInfo.Prompt = offlineData.Prompt;
      OfflineManager.SyncDates(offlineData, (LogConnectionInfo) connectionOpenedInfo);
      connectionOpenedInfo.HandleException = false;
      return connectionOpenedInfo;
    }

    private static LogMacroScriptToolExecutionInfo ToLogMacroScriptToolExecutionInfo(
      OfflineData offlineData)
    {
      LogMacroScriptToolExecutionInfo scriptToolExecutionInfo = new LogMacroScriptToolExecutionInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID, offlineData.Message, offlineData.Comment);
      OfflineManager.SyncDates(offlineData, (LogConnectionInfo) scriptToolExecutionInfo);
      scriptToolExecutionInfo.HandleException = false;
      return scriptToolExecutionInfo;
    }

    private static LogVPNClosedInfo ToLogVPNClosedInfo(OfflineData offlineData)
    {
      LogVPNClosedInfo logVpnClosedInfo = new LogVPNClosedInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID);
      OfflineManager.SyncDates(offlineData, (LogConnectionInfo) logVpnClosedInfo);
      logVpnClosedInfo.HandleException = false;
      return logVpnClosedInfo;
    }

    private static LogVPNOpenedInfo ToLogVPNOpenedInfo(OfflineData offlineData)
    {
      LogVPNOpenedInfo logVpnOpenedInfo = new LogVPNOpenedInfo(offlineData.Connection, offlineData.DataSourceID, offlineData.RepositoryID);
      OfflineManager.SyncDates(offlineData, (LogConnectionInfo) logVpnOpenedInfo);
      logVpnOpenedInfo.HandleException = false;
      return logVpnOpenedInfo;
    }

    /// <summary>
    /// Each ToOfflineData overload picks the stored event type; the opened and closed overloads
    /// also copy their extra fields.
    /// </summary>
    private static OfflineData ToOfflineData(LogCredentialsSentToPluginInfo info) => OfflineManager.ToOfflineDataItem((LogConnectionInfo) info, LogConnectionInfoType.CredentialsSentToPlugin);

    private static OfflineData ToOfflineData(LogVPNOpenedInfo info) => OfflineManager.ToOfflineDataItem((LogConnectionInfo) info, LogConnectionInfoType.VPNOpened);

    private static OfflineData ToOfflineData(LogMacroScriptToolExecutionInfo info) => OfflineManager.ToOfflineDataItem((LogConnectionInfo) info, LogConnectionInfoType.ScriptMacroToolExecution);

    private static OfflineData ToOfflineData(LogConnectionInfoType logConnectionInfoType, Connection connection, string dataSourceID, string message) => OfflineManager.ToOfflineDataItem(new LogConnectionInfo(connection, dataSourceID, message), logConnectionInfoType);

    private static OfflineData ToOfflineData(LogVPNClosedInfo info) => OfflineManager.ToOfflineDataItem((LogConnectionInfo) info, LogConnectionInfoType.VPNClosed);

    private static OfflineData ToOfflineData(LogConnectionOpenedInfo info)
    {
      OfflineData offlineDataItem = OfflineManager.ToOfflineDataItem((LogConnectionInfo) info, LogConnectionInfoType.ConnectionOpened);
      if (offlineDataItem == null)
        return (OfflineData) null;
      offlineDataItem.IsEmbedded = info.IsEmbedded;
      offlineDataItem.OpenConnectionMode = info.OpenConnectionMode;
      offlineDataItem.Prompt = info.Prompt;
      // A missing result ID is stored as null; otherwise its string form.
      offlineDataItem.ResultID = !info.ResultID.HasValue ? (string) null : info.ResultID.ToString();
      offlineDataItem.SupportClose = info.SupportClose;
      return offlineDataItem;
    }

    private static OfflineData ToOfflineData(LogConnectionClosedInfo info)
    {
      OfflineData offlineDataItem = OfflineManager.ToOfflineDataItem((LogConnectionInfo) info, LogConnectionInfoType.ConnectionClosed);
      if (offlineDataItem == null)
        return (OfflineData) null;
      offlineDataItem.ActiveTime = info.ActiveTime;
      offlineDataItem.CloseMode = info.CloseMode;
      offlineDataItem.ClosePrompt = info.ClosePrompt;
      offlineDataItem.ResultID = info.ResultID;
      offlineDataItem.StartDateTime = info.StartDateTime;
      offlineDataItem.StartDateTimeUtc = info.StartDateTimeUtc;
      offlineDataItem.EndDateTime = info.EndDateTime;
      offlineDataItem.EndDateTimeUtc = info.EndDateTimeUtc;
      return offlineDataItem;
    }

    /// <summary>
    /// Shared part of every stored event: connection ID when there is a connection, dates, message,
    /// comment and data source and repository IDs; a null info gives null and nothing is written.
    /// </summary>
    private static OfflineData ToOfflineDataItem(LogConnectionInfo info, LogConnectionInfoType logConnectionInfoType)
    {
      if (info == null)
        return (OfflineData) null;
      OfflineData offlineData = new OfflineData(logConnectionInfoType);
      if (info.Connection != null)
        offlineData.ConnectionID = info.Connection.ID.ToString();
      OfflineManager.SyncDates(info, offlineData);
      offlineData.Message = info.Message;
      offlineData.Comment = info.Comment;
      offlineData.DataSourceID = info.DataSourceID;
      offlineData.RepositoryID = info.RepositoryID;
      return offlineData;
    }

    /// <summary>
    /// Writes version, cache ID and expiration into the engine for DoSave.
    /// </summary>
    private static void UpdateOffline(
      BaseConnectionDataSource dataSource,
      string connectionCacheID,
      byte[] connectionCacheVersion,
      DateTime expiration)
    {
      if (dataSource == null)
        return;
      BaseOfflineEngine offlineEngine = dataSource.OfflineEngine;
      offlineEngine.Initialize(false);
      offlineEngine.Version = connectionCacheVersion;
      // An empty cache ID is stored as Guid.Empty; any other value must parse as a GUID or the
      // Guid constructor throws a FormatException.
      if (string.IsNullOrEmpty(connectionCacheID))
        offlineEngine.CacheID = Guid.Empty;
      else
        offlineEngine.CacheID = new Guid(connectionCacheID);
      offlineEngine.UpdateOffline(expiration);
    }

    /// <summary>
    /// Switches the data source to offline after password, offline validation, two-factor and
    /// time-based access checks. IsGoingOffline prevents reentry. The inner finally marks the
    /// service ready, refreshes views when refresh is still true, and updates control state, even
    /// on early returns; a failed permission check returns before that finally is entered.
    /// </summary>
    public static void GoOffline(BaseConnectionDataSource dataSource, bool refresh = true)
    {
      if (dataSource == null || IsGoingOffline)
        return;
      IsGoingOffline = true;
      try
      {
        if (!OfflineManager.AllowOffline(dataSource, OfflineMode.Synchronize, true))
          return;

        try
        {
          // A GoOnline in progress is turned back into offline mode directly, and the refresh runs
          // in the finally block.
          if (dataSource.IsGoingOnline)
          {
            dataSource.IsOffline = true;
            dataSource.IsGoingOnline = false;
            refresh = true;
            return;
          }
          OfflineManager.LoadSecurity(dataSource);
          if (Kernel.OptionService.Options.OfflineSecurity == OfflineSecurity.Password
              && Kernel.OptionService.Options.PromptForOfflineAccess)
          {
            // At most three attempts; cancelling the password dialog returns without
            // disconnecting, while three wrong passwords call GoDisconnected.
            int num = 0;
            bool passwordValid = false;
            do
            {
              if (!OfflineManager.ShowOfflinePassword(out SecureString password))
              {
                return;
              }
              passwordValid = OfflineManager.CompareAndMigrateOfflinePassword(password);
              ++num;
            }
            while (!passwordValid && num < 3);
            if (!passwordValid)
            {
              OfflineManager.GoDisconnected();
              return;
            }
          }
          Kernel.ConnectionService.LoadDataSourceSettingsFromOfflineIfNotYetLoaded(dataSource);
          TwoFactorInfo resolvedTwoFactorInfo;
          // Data sources that support it validate against the stored security info; a failure
          // counts as a user cancel with no view refresh.
          if (dataSource.Security.IsOfflinePasswordValidationSupported && !dataSource.Security.ValidateOfflinePassword(OfflineManager.InternalLoadSecurity(dataSource)))
          {
            dataSource.UserCancelled = true;
            refresh = false;
            return;
          }
          resolvedTwoFactorInfo = dataSource.GetResolvedTwoFactorInfo();
          // With the prompt setting on, missing two-factor info cancels without prompting, None
          // skips the prompt, and any other type prompts and cancels if the prompt fails.
          if (Kernel.ConnectionService.DataSourceSettings.PromptForTwoFactorBeforeGoingOffline 
            && (resolvedTwoFactorInfo == null || resolvedTwoFactorInfo.AuthenticationType != TwoFactorAuthenticationType.None)
            && (resolvedTwoFactorInfo == null || !dataSource.PromptForTwoFactorBeforeGoingOffline()))
          {
            dataSource.UserCancelled = true;
            refresh = false;
            return;
          }
          dataSource.IsOffline = true;
          // Time-based access is checked against the user from the offline engine; a refusal shows
          // a message and marks the data source as cancelled.
          if (!SecurityManager.VerifyUserTimeBasedAccess(OfflineManager.GetOfflineEngine(dataSource).User))
          {
            Kernel.UIService.ShowMessage(MsgResources.AccessToTheDataSourceRefusedPleaseContactYourAdministrator);
            dataSource.UserCancelled = true;
            return;
          }
          SecurityManager.TimeBasedAccessTimer.Start();
          // AutoLockOnGoOffline logs off a logged-in user right after switching offline.
          if (Kernel.DataSourceService.DataSourceSettings.AutoLockOnGoOffline == DefaultBoolean.True && Kernel.DataSourceService.DataSource.IsLogged)
            Kernel.ConnectionService.Logoff();
        }
        finally
        {
          Kernel.ConnectionService.IsReady = true;
          if (refresh)
          {
            // View refreshes go through ThreadManager.Invoke because this method can run off the
            // UI thread, such as from GoOfflineFromException.
            ThreadManager.Invoke(() =>
            {
              RepositoryManager.Refresh(false);
              Kernel.UIService.FrmMain.RefreshDataSources();
              ((IConnectionSource)Kernel.UIService.FrmMain).RefreshView(false);
            }, false, false);
          }
          OfflineManager.UpdateControlState();
        }
      }
      finally
      {
        IsGoingOffline = false;
      }
    }

    /// <summary>
    /// Returns the current data source to online and syncs its offline edits. Nothing happens when
    /// it is not offline; an unreachable server shows an error and it stays offline.
    /// </summary>
    public static void GoOnline()
    {
      BaseConnectionDataSource dataSource = Kernel.ConnectionService.DataSource;
      if (dataSource == null || !dataSource.OfflineEngine.DataSource.IsOffline)
        return;
      if (!Kernel.DataSourceService.IsDataSourceOnline(dataSource))
      {
        Kernel.UIService.ShowErrorMessage(MsgResources.TheDataSourceIsOffline, false);
      }
      else
      {
        try
        {
          // IsGoingOnline lets a GoOffline called during the sync put the data source back
          // offline; it is cleared in finally.
          dataSource.IsGoingOnline = true;
          dataSource.UserCancelled = false;
          dataSource.OfflineEngine.DataSource.IsOffline = false;
          OfflineManager.SyncOfflineChanges(dataSource.OfflineEngine.GetOfflineEdits());
          Kernel.UIService.FrmMain.LoadAllConnectionView(true);
          Kernel.UIService.FrmMain.RefreshDataSources();
        }
        finally
        {
          dataSource.IsGoingOnline = false;
          OfflineManager.UpdateControlState();
        }
      }
    }

    /// <summary>
    /// Reloads live connections, pairs each offline edit with the live connection of the same ID,
    /// and has the engine reapply the edits on top.
    /// </summary>
    public static void MergeOfflineChanges()
    {
      BaseOfflineEngine currentOfflineEngine = OfflineManager.CurrentOfflineEngine;
      if (currentOfflineEngine == null)
        return;
      List<OfflineChange> offlineEdits = OfflineManager.GetOfflineEdits(currentOfflineEngine.DataSource);
      Kernel.ConnectionService.RefreshConnections();
      Connection[] connections = Kernel.ConnectionService.Connections;
      ((IEnumerable<OfflineChange>) offlineEdits).Where<OfflineChange>((Func<OfflineChange, bool>) (c => c.Offline != null)).ForEach<OfflineChange>((Action<OfflineChange>) (c => c.Live = ((IEnumerable<Connection>) connections).FirstOrDefault<Connection>((Func<Connection, bool>) (l => l.ID == c.Offline.ID))));
      currentOfflineEngine.ReApplyToOffline(offlineEdits);
    }

    /// <summary>
    /// Queues DoSave on the thread pool and returns at once; exceptions from the save are logged
    /// silently.
    /// </summary>
    public static void Save(BaseConnectionDataSource dataSource)
    {
      ThreadPool.QueueUserWorkItem((WaitCallback) (item =>
      {
        try
        {
          OfflineManager.DoSave(item);
        }
        catch (Exception ex)
        {
          LogManager.LogSilentError(ex);
        }
      }), (object) dataSource);
    }

    /// <summary>
    /// Shows pending offline edits, applies accepted ones, undoes rejected ones, then syncs user
    /// overrides and private vault. Returns false only when the dialog is declined, after the
    /// engine snapshot is restored. A nested call returns true at once.
    /// </summary>
    public static bool SyncOfflineChanges(List<OfflineChange> changes, bool showGoOffline = false)
    {
      if (changes == null)
        changes = new List<OfflineChange>();
      if (OfflineManager.IsSyncingChanges)
        return true;
      BaseOfflineEngine offlineEngine = OfflineManager.CurrentOfflineEngine;
      // Without Edit permission nothing is synced; the views are refreshed, and a user cancel
      // during that refresh puts the data source back offline.
      if (!OfflineManager.AllowOfflineEdit)
      {
        if (Kernel.UIService.FrmMain != null)
        {
          try
          {
            Kernel.UIService.FrmMain.RefreshDataSources();
            ((IConnectionSource)Kernel.UIService.FrmMain).RefreshView(true);
          }
          catch (Exception ex)
          {
            if (Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
            {
              Kernel.ConnectionService.IsReady = true;
              offlineEngine.DataSource.IsOffline = true;
              Kernel.UIService.FrmMain.RefreshDataSources();
              ((IConnectionSource)Kernel.UIService.FrmMain).RefreshView(false);
              return true;
            }
            throw;
          }
        }
        return true;
      }
      OfflineManager.IsSyncingChanges = true;
      bool flag1 = true;
      bool canceledSync = true;
      try
      {
        // Snapshot of engine state taken before anything changes, used by RevertChanges and the
        // override and vault syncs below.
        byte[] version = offlineEngine.Version;
        string privateConnections = offlineEngine.PrivateConnections;
        string privateConnectionCacheId = offlineEngine.PrivateConnectionCacheID;
        string privateConnectionCacheIdOriginal = offlineEngine.PrivateConnectionCacheIDOriginal;
        string userOverrides = offlineEngine.UserOverrides;
        string userOverridesHash = offlineEngine.UserOverridesHash;
        string userOverridesHashOriginal = offlineEngine.UserOverridesHashOriginal;
        if (!showGoOffline)
          Kernel.ConnectionService.RefreshConnections();
        // Refreshing connections can leave the data source offline, in which case there is nothing
        // to sync.
        if (OfflineManager.IsOffline)
          return true;
        Connection[] liveConnections = OfflineManager.GetConnections();
        if (changes.Count != 0)
        {
          // Each change is paired with the live connection of the same ID; Live stays null when
          // GetConnections failed or the connection is gone.
          changes.Where<OfflineChange>((Func<OfflineChange, bool>) (c => c.Offline != null)).ForEach<OfflineChange>((Action<OfflineChange>) (c => c.Live = ((IEnumerable<Connection>) liveConnections).FirstOrDefault<Connection>((Func<Connection, bool>) (l => l.ID == c.Offline.ID))));
          if (!OfflineManager.ShowOfflineChanges(changes, showGoOffline))
          {
            // Declining with showGoOffline tries GoOffline and throws
            // UserCancelConnectionException if still online; without it the data source is simply
            // marked offline.
            if (showGoOffline)
            {
              OfflineManager.GoOffline(offlineEngine.DataSource);
              if (!OfflineManager.IsOffline)
                throw new UserCancelConnectionException();
            }
            else
            {
              offlineEngine.DataSource.IsOffline = true;
            }
            OfflineManager.RevertChanges(offlineEngine, changes, version, privateConnections, privateConnectionCacheId, privateConnectionCacheIdOriginal, userOverrides, userOverridesHash, userOverridesHashOriginal);
            return false;
          }
          canceledSync = false;
          // Rejects run before accepts, and their failure counts are added for a single error
          // message.
          int num = OfflineManager.ProcessRejects((IEnumerable<OfflineChange>) changes) + OfflineManager.ProcessAccepts((IEnumerable<OfflineChange>) changes);
          if (num > 0)
            Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.XOfflineEditsFailedToSyncViewTheApplicationLogForMoreInformation, (object) num));
        }
        // Without Synchronize permission the override, vault and cache identity steps are skipped.
        if (!OfflineManager.AllowOffline(offlineEngine.DataSource, OfflineMode.Synchronize))
          return true;
        OfflineManager.SyncOfflineUserOverrideChanges(offlineEngine, userOverridesHashOriginal, userOverridesHash, userOverrides);
        OfflineManager.SyncOfflinePrivateVaultChanges(privateConnectionCacheIdOriginal, privateConnectionCacheId, privateConnections);
        // The engine's version and cache ID become the data source's, unless null or Guid.Empty.
        if (offlineEngine.Version != null)
          offlineEngine.DataSource.ConnectionCacheVersion = offlineEngine.Version;
        if (offlineEngine.CacheID != Guid.Empty)
          offlineEngine.DataSource.ConnectionCacheID = offlineEngine.CacheID.ToString();
        return true;
      }
      catch (Exception ex)
      {
        // A user cancel clears the cache and turns off the view refresh in finally before
        // rethrowing; any other exception is rethrown as it is.
        if (!Kernel.ErrorService.IsException<UserCancelConnectionException>(ex))
          throw;
        else
        {
          OfflineManager.Clear();
          flag1 = false;
          throw;
        }
      }
      finally
      {
        // Data sources are refreshed in every case; the view refresh is skipped after a user
        // cancel, and is partial unless the sync dialog was accepted.
        if (Kernel.UIService.FrmMain != null)
        {
          Kernel.UIService.FrmMain.RefreshDataSources();
          if (flag1)
            OfflineManager.RefreshView(canceledSync);
        }
        OfflineManager.IsSyncingChanges = false;
      }
    }

    /// <summary>
    /// Any failure reading live connections yields an empty array, so the sync goes on with no live
    /// matches.
    /// </summary>
    private static Connection[] GetConnections()
    {
      try
      {
        return Kernel.DataSourceService.DataSource.GetConnections();
      }
      catch
      {
        return new Connection[0];
      }
    }

    private static BaseOfflineEngine GetOfflineEngine(
      BaseConnectionDataSource dataSource,
      OfflineEngineType engineType)
    {
      // Unlisted engine types, including None, get an OpenMCDFv2 engine.
      switch (engineType)
      {
        case OfflineEngineType.OpenMCDF:
          return (BaseOfflineEngine)new OpenMCDFOfflineEngine(dataSource);
        case OfflineEngineType.OpenMCDFv2:
          return (BaseOfflineEngine)new OpenMCDFv2OfflineEngine(dataSource);
        case OfflineEngineType.SQLite:
          return (BaseOfflineEngine)new SqLiteOfflineEngine(dataSource);
        default:
          return (BaseOfflineEngine)new OpenMCDFv2OfflineEngine(dataSource);
      }
    }

    /// <summary>
    /// A cancelled sync only refreshes the view; otherwise connections are reloaded through the
    /// action service.
    /// </summary>
    private static void RefreshView(bool canceledSync)
    {
      if (canceledSync)
        ((IConnectionSource)Kernel.UIService.FrmMain).RefreshView(true);
      else
        Kernel.ActionService.RefreshConnections(false, false, true, false, RefreshConnectionsMode.Normal);
    }

    private static void ShowDiagnoseMCDFOfflineCache(BaseConnectionDataSource dataSource) => Kernel.UIService.ShowDiagnoseMCDFOfflineCache(dataSource);

    private static void ShowDiagnoseSQLiteOfflineCache(BaseConnectionDataSource dataSource, bool cache) => Kernel.UIService.ShowDiagnoseSQLiteOfflineCache(dataSource, cache);

    private static bool ShowOfflineChanges(List<OfflineChange> changes, bool showGoOffline) => Kernel.UIService.ShowSyncOfflineChanges(changes, showGoOffline);

    /// <summary>
    /// Cancelling gives false and a null password; otherwise the typed text becomes a SecureString.
    /// </summary>
    private static bool ShowOfflinePassword(out SecureString password)
    {
      IOfflinePasswordResult offlinePassword = Kernel.UIService.ShowOfflinePassword(string.Empty, false);
      if (offlinePassword.Canceled)
      {
        password = (SecureString) null;
        return false;
      }
      password = offlinePassword.Password.ToSecureString();
      return true;
    }

    private static void UpdateControlState()
    {
      Kernel.UIService.UpdateNavigationTabLocation();
    }
  }
}
