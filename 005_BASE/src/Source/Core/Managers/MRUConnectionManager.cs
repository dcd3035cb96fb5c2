/*
 * Keeps a most-recently-used list of connections for the current data source, cached in a static
 * field and rebuilt whenever the data source ID changes. The MRU property reads entries either
 * from the data source's remote MRU store or from a local file. A missing or unreadable file
 * yields an empty item. Add and Clear change the cached item first, then push the change to the
 * remote store or save it to the file. MRUDetails turns each stored entry into a connection,
 * capped at MRUMaxItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class MRUConnectionManager
	{
		private static MRUItem mruItem;

		public static bool DisableRemote { get; set; }

		public static bool IsCurrent => DataSourceService.DataSourceSettings != null && UIService.ViewMode == ViewMode.MostRecentlyUsed;

		public static MRUConnectionDetail[] MRUDetails
		{
			get
			{
				if (OptionService.Options.MRUMaxItem < 1)
				{
					return new MRUConnectionDetail[0];
				}

				var list = new List<MRUConnectionDetail>();

				foreach (var mruConnection in MRU.MRUConnections)
				{
					// Uses the connection currently in the data source and rebuilds one from the
					// stored entry only when the lookup returns null.
					var connection = ConnectionService.FindConnection(mruConnection.ID) ?? mruConnection.CreateConnection();

					var item = new MRUConnectionDetail { Connection = connection, Date = mruConnection.Date };

					list.Add(item);

					if (list.Count >= OptionService.Options.MRUMaxItem)
					{
						break;
					}
				}

				return list.ToArray();
			}
		}

		/// <summary>
		/// With MRUMaxItem of 10, Add trims the stored list to 20 entries, while MRUDetails returns
		/// at most 10.
		/// </summary>
		private static int MaxBufferSize => OptionService.Options.MRUMaxItem * 2;

		private static MRUItem MRU
		{
			get
			{
				var dataSourceId = ConnectionService.DataSource.ID;

				// The cache is valid only for the same data source; switching data sources reloads
				// from remote or file.
				if (mruItem != null && mruItem.DataSourceID == dataSourceId)
				{
					return mruItem;
				}

				if (IsRemote())
				{
					mruItem = CreateMruItem(dataSourceId);
					mruItem.MRUConnectionArray = ConnectionService.DataSource.MRU.GetMRUs().ToArray();

					return mruItem;
				}

				var fileName = FileService.CurrentMruFileName;

				if (File.Exists(fileName))
				{
					try
					{
						mruItem = SerializationManager.LoadObjectFromFile<MRUItem>(fileName, true);
					}
					catch (Exception ex)
					{
						// A failed load is logged and replaced by an empty item, which the next
						// Save writes over the file.
						LogManager.LogDebug(ex, false, true);

						mruItem = CreateMruItem(dataSourceId);
					}
				}
				else
				{
					mruItem = CreateMruItem(dataSourceId);
				}

				return mruItem;
			}
		}

		public static void Add(Connection connection)
		{
			if (ConnectionService.DataSource == null ||
				OptionService.Options.MRUMaxItem < 1 ||
				connection == null ||
				connection.ConnectionType == ConnectionType.Group)
			{
				return;
			}

			var mru = MRU;

			// Removing by ID first keeps each connection in the list once; trimming then drops
			// entries from the end.
			mru.Remove(connection.ID);
			mru.Add(connection);

			while (mru.MRUConnections.Count > MaxBufferSize)
			{
				mru.MRUConnections.RemoveAt(mru.MRUConnections.Count - 1);
			}

			if (IsRemote())
			{
				// DisableRemote skips only the remote push; the cached list above has already been
				// updated.
				if (DisableRemote)
				{
					return;
				}

				ConnectionService.DataSource.MRU.AddMRU(connection);
			}
			else
			{
				Save();
			}
		}

		public static void Clear()
		{
			MRU.Clear();

			if (IsRemote())
			{
				ConnectionService.DataSource.MRU.ClearMRUs();
			}
			else
			{
				Save();
			}
		}

		private static MRUItem CreateMruItem(Guid dataSourceId) => new MRUItem
		{
			DataSourceID = dataSourceId
		};

		private static bool IsRemote() => ConnectionService.DataSource.MRU.IsRemote;

		private static void Save()
		{
			try
			{
				// Reads through the MRU property, so it saves the item for the current data
				// source.
				SerializationManager.SaveObjectToFile(FileService.CurrentMruFileName, MRU);
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex, false, true);
			}
		}
	}
}
