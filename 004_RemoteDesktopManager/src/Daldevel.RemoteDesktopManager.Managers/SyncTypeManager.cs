/*
 * Manages synchronizer connections by keeping the registered sync descriptors, the known sync
 * connections, and the time each was last synchronized. Synchronization runs on background tasks,
 * either for one connection on demand or for clones of all known sync connections. The clone-based
 * pass is triggered both by Tick and by a one-second timer used for periodic refresh; the timer
 * starts as soon as the type is initialized. Each run fills a SyncConnectionResult through
 * DoSynchronize. ProcessResult then applies the result's deletions, moves and additions to the
 * data source in one batch.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Timers;
	using Daldevel.RemoteDesktopManager.Business;
	using Daldevel.RemoteDesktopManager.Kernel;
using ActionService = Daldevel.RemoteDesktopManager.Kernel.ActionService;
	using Daldevel.RemoteDesktopManager.Properties;
	using Daldevel.RemoteDesktopManager.Services;
	using Timer = System.Timers.Timer;
	using Utils;

	public static class SyncTypeManager
	{
		private static readonly List<SyncTypeDescriptor> descriptors;

		/// <summary>
		/// Holds at most one entry per connection ID, which SetLastSychronizationDate replaces on
		/// each run. It is a list of pairs, so lookups are linear.
		/// </summary>
		private static readonly List<KeyValuePair<Guid, DateTime>> lastSynchronizationDates;

		/// <summary>
		/// Seconds counted by the timer since the last forced refresh. The count is set back to
		/// zero whenever the force-refresh option is off.
		/// </summary>
		private static int forceRefreshTickCount;
		/// <summary>
		/// Set once Tick has triggered SynchronizeAll, so Tick does not trigger it again until
		/// Reset clears the flag.
		/// </summary>
		private static bool synched;
		private static int tickCount;

		static SyncTypeManager()
		{
			descriptors = new List<SyncTypeDescriptor>();
			lastSynchronizationDates = new List<KeyValuePair<Guid, DateTime>>();
			SyncConnections = new List<Connection>();

			// System.Timers.Timer raises Elapsed on a thread-pool thread about once a second, so
			// the handler runs off the thread that initialized the type.
			TimerForceRefresh = new Timer { Interval = 1000 };
			TimerForceRefresh.Elapsed += TimerForceRefresh_Tick;
			TimerForceRefresh.Start();

			Load();
		}

		#region #Singleton

		public static SyncTypeDescriptor[] Descriptors
		{
			get
			{
				return descriptors.ToArray();
			}
		}

		/// <summary>
		/// Raised and lowered around each descriptor Sync call in DoSynchronize, so a nonzero value
		/// means a synchronizer is running.
		/// </summary>
		public static int RunningSynchronizerCount { get; set; }

		public static List<Connection> SyncConnections { get; private set; }

		public static Timer TimerForceRefresh { get; set; }

		#endregion #Singleton

		#region #Methods

		/// <summary>
		/// Matches on SyncType and on the document's subtype, ignoring case, with null treated as
		/// empty. Connections that are not of type Sync return null without a search.
		/// </summary>
		public static SyncTypeDescriptor Find(Connection connection)
		{
			if (connection is null || connection.ConnectionType != ConnectionType.Sync)
			{
				return null;
			}
			foreach (SyncTypeDescriptor descriptor in descriptors)
			{
				if (descriptor.ConnectionType == connection.Sync.SyncType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connection.Document.ConnectionSubType).ToUpper())
				{
					return descriptor;
				}
			}

			return null;
		}

		public static SyncTypeDescriptor Find(SyncConnectionType connectionType, string connectionSubType)
		{
			foreach (SyncTypeDescriptor descriptor in descriptors)
			{
				if (descriptor.ConnectionType == connectionType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
				{
					return descriptor;
				}
			}

			return null;
		}

		public static DateTime? GetLastSynchronizationDate(Guid connectionId)
		{
			foreach (KeyValuePair<Guid, DateTime> kvp in lastSynchronizationDates)
			{
				if (kvp.Key == connectionId)
				{
					return kvp.Value;
				}
			}
			return null;
		}

		public static string GetTypeID(SyncConnectionType connectionType, string connectionSubType)
		{
			if (string.IsNullOrEmpty(connectionSubType))
			{
				return "Sync" + connectionType.ToString();
			}
			else
			{
				return "Sync" + connectionType.ToString() + connectionSubType;
			}
		}

		/// <summary>
		/// Returns null while tasks are still outstanding, when there are no actions, or when the
		/// data source or repository differs from the one recorded in the result. So a result from
		/// another repository is never applied.
		/// </summary>
		public static SyncConnectionLog ProcessResult(SyncConnectionResult result)
		{
			if (result.TaskCount != result.CompletedTaskCount)
			{
				return null;
			}

			if (result.Actions.Length == 0 || !RepositoryManager.IsCurrentRepository(result.DataSourceId, result.RepositoryId))
			{
				return null;
			}

			SyncConnectionLog log = new SyncConnectionLog();

			// All changes run inside one data-source batch through ThreadManager.Invoke. EndBatch
			// sits in a finally, so the batch closes even if an action throws. The view refresh
			// only happens when no action threw.
			ThreadManager.Invoke(() =>
			{
				DataSourceManager.DataSource.BeginBatch();
				try
				{
					foreach (SyncConnectionAction action in result.Actions)
					{
						foreach (Connection deleted in action.DeletedConnections)
						{
							// A top-level entry is deleted outright. A child entry is removed from
							// its parent, and the parent is saved instead.
							if (deleted.Parent is null)
							{
								ConnectionManager.DeleteConnection(ConnectionManager.DataSource, deleted, ConnectionDataSourceDestination.Local);
							}
							else
							{
								Connection parent = deleted.Parent;
								parent.RemoveChild(deleted);
								ConnectionManager.SaveConnection(ConnectionManager.DataSource, parent, null, ConnectionDataSourceDestination.Local, true);
							}

							string logMessage = string.Format(BusinessResources.LogMessage_SyncDeletedConnectionX, deleted.NameExpanded);
							LogManager.LogConnectionInformation(action.Source, logMessage, true);
							log.AddMessage(logMessage);
						}

						foreach (Connection moved in action.MovedConnections)
						{
							Connection parent = moved.Parent;
							if (!(parent is null))
							{
								// Before the moved entry leaves its parent, its own
								// sub-connections are unparented; the parent is saved afterwards.
								ActionService.UnParentSubConnections(moved.ToSingleArray());

								parent.RemoveChild(moved);
								ConnectionManager.SaveConnection(ConnectionManager.DataSource, parent, null, ConnectionDataSourceDestination.Local, true);
							}

							// Moved entries go to the source's mismatch destination group and have
							// their CreationSource cleared before they are saved.
							moved.Group = action.Source.Sync.EntryMismatchDestinationGroup;
							moved.CreationSource = string.Empty;
							ConnectionManager.SaveConnection(ConnectionManager.DataSource, moved, null, ConnectionDataSourceDestination.Local, true);


							string logMessage = string.Format(BusinessResources.LogMessage_SyncMovedConnectionXToY, moved.NameExpanded, action.Source.Sync.EntryMismatchDestinationGroup);
							LogManager.LogConnectionInformation(action.Source, logMessage, true);
							log.AddMessage(logMessage);
						}

						// Within each action, new entries are added last, after that action's
						// deletions and moves.
						foreach (Connection created in action.NewConnections)
						{
							ConnectionManager.AddConnection(DataSourceManager.DataSource, created, false);
							string logMessage = string.Format(BusinessResources.LogMessage_SyncAddedConnectionX, created.NameExpanded);
							LogManager.LogConnectionInformation(action.Source, logMessage, true);
							log.AddMessage(logMessage);
						}
					}
				}
				finally
				{
					DataSourceManager.DataSource.EndBatch();
				}

				UIService.RefreshView();
			}, false, false);

			return log;
		}

		public static void Reset()
		{
			synched = false;
		}

		/// <summary>
		/// Always clears the list first, so a null argument leaves it empty. Only connections of
		/// type Sync are kept. An exception during filtering is logged at debug level and not
		/// rethrown.
		/// </summary>
		public static void SetSyncConnections(List<Connection> list)
		{
			SyncConnections.Clear();
			if (list is null)
			{
				return;
			}

			try
			{
				SyncConnections.AddRange(list.Where(c => c.ConnectionType == ConnectionType.Sync));
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}
		}

		/// <summary>
		/// Checks the edition, the permissions, that sync connections exist, and that the
		/// application is online. Only then does it start a forced run, which synchronizes even
		/// when the connection's automatic sync is off.
		/// </summary>
		public static void Synchronize(Connection connection)
		{
			if (!RegistrationManager.IsEnterpriseEdition)
			{
				RegistrationManager.ShowFeatureNotSupported(MsgResources.SynchronizationIsOnlySupportedInTheEnterpriseEdition);
				return;
			}

			if (!SecurityManager.IsAdministrator && !ConnectionManager.DataSourceSettings.EnableSynchronizationByNonAdministrators)
			{
				UIService.ShowErrorMessage(MsgResources.SynchronizationCanOnlyBeStartedByAnAdministrator);
				return;
			}

			if (SyncConnections.Count == 0 || OfflineManager.IsOffline)
			{
				return;
			}

			// The result expects one task, so ProcessResult applies changes only once that single
			// synchronizer reports completion.
			SyncConnectionResult result = new SyncConnectionResult(1, DataSourceManager.DataSourceID, RepositoryManager.RepositoryID); // Only synch one!

			Task task = new Task(() =>
			{
				UIService.ShowWaitProgress(MsgResources.Synchronizing, () => DoSynchronize(result, connection, true));
			});

			// The continuation runs after the task ends and applies the result. It may exit the
			// application when close-on-disconnect is set and no embedded connection remains. It
			// then reports the outcome unless the connection is silent.
			task.ContinueWith(task2 =>
			{
				SyncConnectionLog log = ProcessResult(result);

				if (AutoOpenManager.CloseOnDisconnnect && EmbeddedViewService.ConnectionCount == 0)
				{
					UIService.ExitApplication();
				}

				if (log is null)
				{
					return;
				}

				if (string.IsNullOrEmpty(log.Message))
				{
					if (!connection.Sync.IsSilent)
					{
						UIService.ShowMessage(MsgResources.NoNewComputerFound);
					}

					return;
				}
				else
				{
					if (!connection.Sync.IsSilent)
					{
						UIService.ShowMessage(log.Message);
					}

					return;
				}
			});

			task.Start();
		}

		/// <summary>
		/// Returns silently unless the user is an administrator, the edition is enterprise, and the
		/// application is online. Unlike Synchronize, it shows no message and has no option for
		/// non-administrators.
		/// </summary>
		public static void SynchronizeAll()
		{
			if (!SecurityManager.IsAdministrator || !RegistrationManager.IsEnterpriseEdition || OfflineManager.IsOffline)
			{
				return;
			}

			Connection[] actualConnections = SyncConnections.ToArray();
			if (actualConnections.Length == 0)
			{
				return;
			}

			// Clones are synchronized, so the background loop works on separate copies rather than
			// on the instances held in SyncConnections.
			Connection[] syncArray = new Connection[actualConnections.Length];
			for (int i = 0; i < syncArray.Length; i++)
			{
				syncArray[i] = actualConnections[i].Clone();
			}

			Task.Factory.StartNew(() =>
			{
				// Captured once, so ProcessResult checks every result in this pass against the
				// same data source and repository.
				string dsId = DataSourceManager.DataSourceID;
				string repoId = RepositoryManager.RepositoryID;

				foreach (Connection connection in syncArray)
				{
					SyncConnectionResult result = new SyncConnectionResult(1, dsId, repoId);
					// Runs without force, so connections with AutomaticSync off are skipped. Each
					// result is processed before the next connection starts.
					DoSynchronize(result, connection, false);
					ProcessResult(result);
				}
			});
		}

		/// <summary>
		/// Starting from zero, the 31st call makes tickCount 31, resets it to 0, and triggers
		/// SynchronizeAll if the synched flag is not yet set. Later calls only count.
		/// </summary>
		public static void Tick()
		{
			tickCount++;

			if (tickCount > 30)
			{
				tickCount = 0;
				if (!synched)
				{
					synched = true;
					SynchronizeAll();
				}
			}
		}

		/// <summary>
		/// Leaves the result untouched when the connection is null, when execution is disabled in
		/// the options, when automatic sync is off and the run is not forced, or when no descriptor
		/// matches.
		/// </summary>
		private static void DoSynchronize(SyncConnectionResult result, Connection connection, bool force)
		{
			if (connection is null)
			{
				return;
			}

			if (!OptionManager.Options.SynchronizerEnableExecution)
			{
				return;
			}

			if (!force && !connection.Sync.AutomaticSync)
			{
				return;
			}

			SyncTypeDescriptor descriptor = Find(connection.Sync.SyncType, connection.Sync.ConnectionSubType);
			if (descriptor is null)
			{
				return;
			}

			RunningSynchronizerCount++;

			try
			{
				// The date is recorded before Sync runs, so it marks when the attempt started,
				// even if the descriptor throws.
				SetLastSychronizationDate(connection);

				descriptor.Sync(result, connection);
			}
			finally
			{
				RunningSynchronizerCount--;
			}
		}

		private static void Load()
		{
			descriptors.Add(new EC2SyncDescriptor());
		}

		/// <summary>
		/// Only connections present in SyncConnections get a date. Any existing entry for the ID is
		/// removed before the new one is added.
		/// </summary>
		private static void SetLastSychronizationDate(Connection connection)
		{
			foreach (Connection syncConnection in SyncConnections)
			{
				if (syncConnection.ID != connection.ID)
				{
					continue;
				}

				if (lastSynchronizationDates.Any(c => c.Key == connection.ID))
				{
					lastSynchronizationDates.Remove(lastSynchronizationDates.FirstOrDefault(c => c.Key == connection.ID));
				}

				lastSynchronizationDates.Add(new KeyValuePair<Guid, DateTime>(connection.ID, DateTime.Now));
			}
		}

		private static void TimerForceRefresh_Tick(object sender, EventArgs e)
		{
			if (!OptionManager.Options.SynchronizerForceAutomaticRefresh)
			{
				forceRefreshTickCount = 0;
				return;
			}
			forceRefreshTickCount++;

			// The option is in minutes. A value of 5 needs 300 one-second ticks before
			// SynchronizeAll runs and the counter restarts.
			if (forceRefreshTickCount >= OptionManager.Options.SynchronizerAutomaticRefreshTimer * 60)
			{
				forceRefreshTickCount = 0;
				SynchronizeAll();
			}
		}

		#endregion #Methods
	}
}
