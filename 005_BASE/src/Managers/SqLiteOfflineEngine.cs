/*
 * Keeps a local offline copy of connections in a password-protected SQLite file through
 * Mono.Data.Sqlite. The Connections table holds each connection's serialized data, the data before
 * local edits and a pending offline action; DatabaseInfo is a single row with the schema version,
 * cache ID, version blob, expiration and settings; Properties is a key/value store. DoInitialize
 * creates the file and then applies the ordered upgrade scripts from the stored schema version
 * onward. Nearly every statement goes through private wrappers that choose locked or unlocked
 * helper calls and recover from SQLite corruption: they repair, retry once, and as a last resort
 * delete and recreate the file. Version and CacheID are read lazily and only once.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers {
	public class SqLiteOfflineEngine : BaseOfflineEngine {
		/// <summary>
		/// Rebuilt on every read from the current file name and offline password, with pooling
		/// appended, so a changed password takes effect on the next call.
		/// </summary>
		internal override string ConnectionString => new Mono.Data.Sqlite.SqliteConnectionStringBuilder() {
			DataSource = OfflineFileName,
			Password = DataSource.OfflinePassword.FromSecureString()
		}.ConnectionString + ";Pooling=True;Max Pool Size=20;";

		/// <summary>
		/// Script at index i moves the schema from version i to i+1, and the stored DatabaseVersion
		/// is the count already applied. New scripts must only be appended, or existing files would
		/// skip or repeat steps.
		/// </summary>
		private static readonly List<string> upgradeScripts = new List<string>();

		static SqLiteOfflineEngine() {
			InitializeUpgradeScript();
		}

		/// <summary>
		/// Set by LoadMeta once a DatabaseInfo row has been read; InitMeta does nothing while it is
		/// true.
		/// </summary>
		private bool metaLoaded;

		private static void NativeCodeCrashWorkaround() {
		}

		private string DecryptData(string data) {
			return data;
		}

		/// <summary>
		/// Produces the text stored in the Data column by serializing a copy of the connection made
		/// with Copy(null).
		/// </summary>
		private string EncryptData(Connection connection) {
			return SerializeConnection(connection.Copy(null));
		}

		public SqLiteOfflineEngine(BaseConnectionDataSource dataSource) : base(dataSource) { }

		public override bool HasOfflineSessionChanges {
			get {
				
				try {
					// Deletes count here because a local Delete is kept as a marked row until it
					// is synchronized. If ExecuteScalar swallows an error it returns null, and
					// null > 0 is false.
					var rowCount = ExecuteScalar<long?>(ConnectionString, "select count(*) from Connections where OfflineAction in ('Add', 'Edit', 'Delete');", null);
					return rowCount > 0;
				}
				catch (Exception) {
					return false;
				}
			}
		}

		public override void AddOrUpdate(Connection connection, OfflineAction? offlineAction, string originalData) {
			// The SQL uses positional ? markers, so array order is binding order: the delete takes
			// the first ID, and the insert takes the remaining four. A null action is stored as
			// DBNull, which marks the row as in sync.
			var parameters = new Mono.Data.Sqlite.SqliteParameter[] {
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@IDDelete", Value = connection.ID},
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@ID", Value = connection.ID},
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@Data", Value = EncryptData(connection) },
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@OriginalData", Value = originalData },
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@OfflineAction", Value = offlineAction == null ? (object)DBNull.Value : offlineAction.ToString() }
			};

			// Delete followed by insert acts as a replace keyed on Id.
			ExecuteNonQuery(ConnectionString, "delete from Connections where Id = ?;\r" +
											  "insert into Connections (Id, Data, OriginalData, OfflineAction) values (?, ?, ?, ?);", parameters);
		}

		public override void ClearOfflineFile(bool saveChanges) {
			// Resets the stored Version along with removing all rows; Vacuum then shrinks the
			// file.
			ExecuteNonQuery(ConnectionString, "delete from Connections;update DatabaseInfo set Version = x'0000000000000000';Vacuum;");
		}

		public override string DoGetProperty(string propertyName) {
			try {
				var parameters = new[] {
					new Mono.Data.Sqlite.SqliteParameter("@Key", propertyName)
				};
				// Returns null when no row matches. Non-SQLite exceptions are logged in the catch
				// below and also give null.
				var value = ExecuteScalar<string>(ConnectionString, "select [Value] from [Properties] where [Key] = ?", parameters);
				return value;
			}
			catch (Exception ex) {
				LogManager.LogDebug(ex);
			}

			return null;
		}

		public override void DoInitialize(bool force = false) {
			// The lock on the shared DataSource stops two callers from creating or upgrading the
			// same file at once. force, as used by ClearCache, bypasses the initialized flag after
			// the file has been deleted.
			lock (DataSource) {
				if (!force && DataSource.IsOfflineInitialized) return;
				if (!OfflineManager.OfflineFileExists(this)) {
					InitializeDatabase();
				}
				// Runs even for an existing file, so an older schema is brought up to the current
				// script count before first use.
				Upgrade();
				DataSource.IsOfflineInitialized = true;
			}
		}

		public override void DoSetProperty(string propertyName, string value) {
			if (DataSource.IsCustomOffline)
				return;

			if (DataSource.AllowOffline(OfflineMode.Full) == false)
				return;

			Initialize();

			try {
				var parameters = new[] {
					new Mono.Data.Sqlite.SqliteParameter("@KeyDelete", propertyName),
					new Mono.Data.Sqlite.SqliteParameter("@Key", propertyName),
					new Mono.Data.Sqlite.SqliteParameter("@Value", value ?? string.Empty)
				};
				// Replace by key; null becomes an empty string because the Value column is NOT
				// NULL.
				ExecuteNonQuery(ConnectionString, "delete from [Properties] where [Key] = ?;\r" +
												  "insert into [Properties] ([Key], [Value]) values (?, ?);", parameters);
			}
			catch (Exception ex) {
				LogManager.LogDebug(ex);
			}
		}

		public override string GetDataSourceSettings() {
			var settings = ExecuteScalar<string>(ConnectionString, "SELECT Settings FROM DatabaseInfo limit 1;");
			return settings;
		}

		public override void ReleaseResources() {
			// ClearAllPools is static and empties every Mono.Data.Sqlite pool in the process, not
			// only this file's pool.
			Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
		}

		public override void SavePassword(string connectionString, System.Security.SecureString password) {
			// The new password comes from DataSource.OfflinePassword; the password argument is not
			// read here.
			SQLiteHelper.ChangePassword(connectionString, DataSource.OfflinePassword);
		}

		internal override void DoAdd(List<Connection> connections) {
			if (connections == null || !connections.Any()) return;

			if (DataSource.AllowOffline(OfflineMode.Full) == false)
				return;

			Initialize();

			// The initial ID values are overwritten for each connection in the loop below; the
			// parameter objects are created once and shared by the prepared command.
			var idParameterDelete = new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@IdDelete", Value = connections.First().ID };
			var idParameter = new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@Id", Value = connections.First().ID };
			var dataParameter = new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@Data", DbType = System.Data.DbType.String };
			var offlineActionParameter = new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@OfflineAction", Value = string.Empty };

			var parameters = new[] { idParameterDelete, idParameter, dataParameter, offlineActionParameter};

			
			// Bypasses the wrapper methods so that the whole batch runs in one transaction with
			// one prepared command. As a result, corruption recovery does not apply here.
			using (var connection = new Mono.Data.Sqlite.SqliteConnection(ConnectionString)) {
				Mono.Data.Sqlite.SqliteTransaction transaction = null;
				try {
                    
					connection.Open();
					transaction = connection.BeginTransaction();

					var command = new Mono.Data.Sqlite.SqliteCommand(connection);
					command.CommandText = ("delete from Connections where Id = ?;\r" +
										   "insert into Connections (Id, Data, OfflineAction) values (?, ?, ?);");
					command.Parameters.AddRange(parameters);
					SQLiteHelper.PrepareDbCommand(command);
					command.Prepare();

                    // The same parameter objects are mutated per item, so each ExecuteNonQuery
                    // binds the current connection's values. An action that
                    // ShouldSerializeOfflineAction rejects is stored as null, meaning in sync.
                    connections.ForEach(c => {
						
						idParameter.Value = c.ID;
						idParameterDelete.Value = c.ID;
						dataParameter.Value = this.EncryptData(c);
						offlineActionParameter.Value = c.ShouldSerializeOfflineAction() ? c.OfflineAction.ToString() : null;
						
						command.ExecuteNonQuery();
					});

					transaction.Commit();
				}
				catch (Exception ex) {
					// Any failure rolls back the whole batch, so no partial set of connections is
					// kept. The error is logged and not rethrown.
					transaction?.Rollback();
					LogManager.LogDebug(ex);
				}
			}

			NativeCodeCrashWorkaround();
		}

		internal override DateTime? DoGetExpiration() {
			var value = ExecuteScalar<DateTime?>(ConnectionString, "select Expiration from DatabaseInfo;");
			return value;
		}

		internal override string DoGetOriginalData(Connection connection) {
			var parameters = new[] {
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@ID", Value = connection.ID }
			};
			// IfNull falls back to Data when no OriginalData was recorded, that is, when the row
			// was not edited since it was stored. Returns null if no row has that ID.
			var value = ExecuteScalar<string>(ConnectionString, "select IfNull(OriginalData, Data) from Connections where ID = ?", parameters);
			return value;
		}

		internal override IEnumerable<Connection> DoLoadConnectionsFromOfflineFile(DebugStopwatch readFromOffline) {
			
			using (var connection = new Mono.Data.Sqlite.SqliteConnection(ConnectionString)) {
				try {
					readFromOffline.Run(false);

					// Two statements in one batch: rows not marked Delete, then the DatabaseInfo
					// meta. Reading the meta here fills Version and CacheID without a second
					// query.
					var reader = ExecuteReader(connection, "select Data from Connections where OfflineAction is null or OfflineAction <> 'Delete';" +
														   "select Version, CacheID from DatabaseInfo;", null);
					var list = new List<DatabaseConnectionInformation>();
					// A null reader means corruption handling deleted and recreated the file, so
					// there is nothing to load.
					if (reader == null) {
						return new List<Connection>();
					}

					while (reader.Read()) {
						list.Add(new DatabaseConnectionInformation() {
							Data = DecryptData(reader.GetString(0))
						});
					}

					if (reader.NextResult()) {
						LoadMeta(reader);
					}

					readFromOffline.Pause();
					return DatabaseConnectionInformation.DeserializeData(list);
				}
				catch (Exception ex) {
					LogManager.LogDebug(ex);
					return new List<Connection>();
				}
				finally {
					// Releases the read lock taken by ExecuteReaderReadLock, which ExecuteReader
					// uses when this same option is on.
					if (OptionService.Options.EnableOfflineReadWriteLocks) {
						SQLiteHelper.ReleaseReadLock();
					}
				}
			}
		}

		internal override void DoRemove(Connection connection) {
			var parameters = new Mono.Data.Sqlite.SqliteParameter[] {
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@ID", Value = connection.ID }
			};
			// Removes the row outright instead of marking it with a Delete action.
			ExecuteNonQuery(ConnectionString, "delete from Connections where Id = ?;", parameters);
		}

		/// <summary>
		/// Keeps three copies in step: the data source's cache version, this engine's Version, and
		/// the DatabaseInfo row.
		/// </summary>
		internal override void DoSetVersion(byte[] rollbackVersion) {
			this.DataSource.ConnectionCacheVersion = rollbackVersion;
			Version = rollbackVersion;
			var parameters = new[] {
				new Mono.Data.Sqlite.SqliteParameter() {ParameterName = "@Version", Value = rollbackVersion}
			};
			ExecuteNonQuery(ConnectionString, "update DatabaseInfo set Version = ?;", parameters);
		}

		internal override List<OfflineChange> GetOfflineEdits() {
			
			using (var connection = new Mono.Data.Sqlite.SqliteConnection(ConnectionString)) {
				try {
					// Unlike the load query, this also includes Delete rows, so removals are
					// reported as edits.
					var reader = ExecuteReader(connection, "select Id, Data from Connections where OfflineAction in ('Add', 'Edit', 'Delete');", null);
					
					var list = new List<DatabaseConnectionInformation>();

					if (reader == null) 
						return new List<OfflineChange>();

					while (reader.Read()) {
						list.Add(new DatabaseConnectionInformation() { ConnectionID = reader.GetGuid(0), Data = reader.GetString(1)});
					}
					
					// Entries that fail to deserialize come back null and are dropped. Each
					// remaining one is paired with its pre-edit XML.
					return DatabaseConnectionInformation.DeserializeData(list)
						.Where(c => c != null)
						.Select(c => new OfflineChange { Offline = c, OriginalXml = GetOriginalData(c) })
						.ToList();
				}
				catch (Exception ex) {
					LogManager.LogDebug(ex);
					return new List<OfflineChange>();
				}
				finally {
					if (OptionService.Options.EnableOfflineReadWriteLocks) {
						SQLiteHelper.ReleaseReadLock();
					}
				}
			}
		}

		internal override void InitializeDatabase() {
			var fileName = OfflineFileName;
			var connectionString = ConnectionString;

			// If the helper finds an existing database, nothing is touched and OfflineVersion
			// keeps its current value.
			if (SQLiteHelper.DatabaseExists(fileName, connectionString))
				return;

			var fileExists = File.Exists(fileName);
			if (!fileExists) {
				Mono.Data.Sqlite.SqliteConnection.CreateFile(fileName);
			}

			SQLiteHelper.SetPassword(connectionString);
			// Zero makes Upgrade run every script. It is replaced below when an existing file
			// already records a schema version.
			DataSource.OfflineVersion = 0;

			try {
				// Any error reading the version of a pre-existing file is ignored, leaving version
				// 0.
				if (fileExists) {
					var version = ExecuteScalar<int?>(connectionString, "select DatabaseVersion from DatabaseInfo;");
					if (version.HasValue) {
						DataSource.OfflineVersion = version.Value;
					}
				}
			}
			catch {
			}
		}

		internal override void UpdateDataSourceSettings() {
			string settings;
			DataSourceSettings dataSourceSettings = ConnectionService.DataSourceSettings;
			// Settings are serialized in FullSync mode. The finally block sets the mode to
			// Database even if serialization throws, whatever the mode was before.
			try {
				dataSourceSettings.SerializationMode = SerializationMode.FullSync;
				settings = SerializationManager.SaveObjectToString(dataSourceSettings);
			}
			finally {
				dataSourceSettings.SerializationMode = SerializationMode.Database;
			}
			var parameters = new[] {
				new Mono.Data.Sqlite.SqliteParameter() {ParameterName = "@Settings", Value = settings}
			};
			this.ExecuteNonQuery(this.ConnectionString, "update DatabaseInfo set Settings = ?;", parameters);
		}

		internal override void UpdateOffline(DateTime expiration) {
			var parameters = new[] {
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@CacheID", Value = this.CacheID },
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@Version", Value = this.Version },
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@Expiration", Value = expiration },
				new Mono.Data.Sqlite.SqliteParameter() { ParameterName = "@Settings", Value = SerializationManager.SaveObjectToString(ConnectionService.DataSourceSettings) }
			};
			// Writes the engine's current CacheID and Version together with the expiration and the
			// serialized settings.
			ExecuteNonQuery(ConnectionString, "update DatabaseInfo set CacheID = ?, Version = ?, Expiration = ?, Settings = ?;", parameters.ToArray());
		}


		/// <summary>
		/// Both loaders share InitMeta, because one DatabaseInfo read yields Version and CacheID
		/// together.
		/// </summary>
		protected override void DoLoadCacheID() {
			InitMeta();
		}

		protected override void DoLoadVersion() {
			InitMeta();
		}

		private static void InitializeUpgradeScript() {
			// Script 0 creates DatabaseInfo and its single row; later scripts update that row and
			// never insert another.
			upgradeScripts.Add(
				"CREATE TABLE IF NOT EXISTS DatabaseInfo (DatabaseVersion int, CacheID Guid, Version BLOB, PRIMARY KEY (DatabaseVersion));\r" +
				"INSERT INTO DatabaseInfo (DatabaseVersion) VALUES (1);"
			);
			upgradeScripts.Add(
				"CREATE TABLE IF NOT EXISTS Connections (\r" +
				"    Id guid NOT NULL, \r" +
				"    Data TEXT NOT NULL,\r" +
				"    PRIMARY KEY (ID)\r" +
				");"
			);
			upgradeScripts.Add("ALTER TABLE DatabaseInfo add Expiration datetime;");
			upgradeScripts.Add("ALTER TABLE Connections add OfflineAction varchar NULL;");
			upgradeScripts.Add("create index IX_Connections_OfflineAction on Connections(OfflineAction);");
			// On an existing file, a new auto_vacuum mode only takes effect after a VACUUM, which
			// the final script supplies.
			upgradeScripts.Add("PRAGMA auto_vacuum = FULL;");
			upgradeScripts.Add("ALTER TABLE DatabaseInfo add Settings varchar NULL;");
			upgradeScripts.Add("ALTER TABLE Connections add OriginalData TEXT NULL;");
			upgradeScripts.Add(
				"CREATE TABLE IF NOT EXISTS Properties (\r" +
				"    [Key] varchar(20) NOT NULL, \r" +
				"    [Value] TEXT NOT NULL,\r" +
				"    PRIMARY KEY (Key)\r" +
				");"
			);
			upgradeScripts.Add("VACUUM;");
		}

		private bool ClearCache(Action<string> report = null) {
			var fileName = OfflineFileName;

			// A missing file counts as success, because there is nothing to clear.
			if (!File.Exists(fileName)) {
				OfflineManager.LogOrReport($"ClearCache - File does not exist ({fileName})", report);
				return true;
			}

			// Two attempts: an IOException, for example when another handle still holds the file,
			// uses up one attempt. Any other exception is logged and rethrown.
			var retryCounter = 2;
			var shouldReCreate = false;

			while (retryCounter > 0) {
				try {
					// Pools are cleared and finalizers run so that released SQLite handles are
					// closed before the delete; the sleeps give that time to happen.
					Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
					Thread.Sleep(100);
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Thread.Sleep(100);

					File.Delete(fileName);
					OfflineManager.LogOrReport($"ClearCache - Offline file has been deleted, recreating new file", report);
					// The counter is zeroed before Initialize(true), so a successful delete ends
					// the loop whatever Initialize then does.
					retryCounter = 0;
					shouldReCreate = true;

					Initialize(true);
				}
				 catch (IOException ex) {
					 OfflineManager.LogOrReport($"ClearCache - {fileName}", report);
					 OfflineManager.LogOrReport(ex, report);
					 retryCounter--;
				 } catch (Exception ex) {

					 OfflineManager.LogOrReport($"ClearCache - {fileName}", report);
					 OfflineManager.LogOrReport(ex, report);
					 throw;
				 }
			}

			// When both attempts fail, the file name is added once to DeleteOnStartUp and the
			// options are saved; the method then returns false.
			if (!shouldReCreate) {
				//Not able to recreate the file : register this storage file for deletion on the next startup
				if (!OptionService.Options.DeleteOnStartUp.Contains(fileName)) {
					OptionService.Options.DeleteOnStartUp.Add(fileName);
					OptionService.SaveOptions();
				}
			}

			return shouldReCreate;
		}

		/// <summary>
		/// On a SqliteException, HandleMalformedFirst repairs only if the error is Corrupt, but the
		/// statement is retried once for any error code. A second Corrupt error triggers ClearCache
		/// and is swallowed. Other second errors are rethrown only when rethrow is true. Non-SQLite
		/// exceptions propagate.
		/// </summary>
		private void ExecuteNonQuery(string connectionString, string sql, Mono.Data.Sqlite.SqliteParameter[] parameters, bool rethrow = false) {
			try {
				if (OptionService.Options.EnableOfflineReadWriteLocks) {
					SQLiteHelper.ExecuteNonQueryWriteLock(connectionString, sql, parameters, true);
				} else {
					SQLiteHelper.ExecuteNonQuery(connectionString, sql, parameters, true);
				}
			} catch (Mono.Data.Sqlite.SqliteException ex) {
				HandleMalformedFirst(ex, sql, parameters);
				try {
					if (OptionService.Options.EnableOfflineReadWriteLocks) {
						SQLiteHelper.ExecuteNonQueryWriteLock(connectionString, sql, parameters, true);
					} else {
						SQLiteHelper.ExecuteNonQuery(connectionString, sql, parameters, true);
					}
				} catch (Mono.Data.Sqlite.SqliteException ex2) {
					if (HandleMalformedSecond(ex2)) { } else {
						if (rethrow) {
							throw;
						}
					}
				}
			}
		}

		private void ExecuteNonQuery(string connectionString, string sql, bool rethrow = false) { 
            this.ExecuteNonQuery(connectionString, sql, null, rethrow); 
        }

        /// <summary>
        /// Same recovery path as ExecuteNonQuery, except that a non-corruption error on retry is
        /// always rethrown. It returns null only after a Corrupt error on retry, and callers check
        /// for that. The reader belongs to the caller's connection, which the caller disposes.
        /// </summary>
        private Mono.Data.Sqlite.SqliteDataReader ExecuteReader(Mono.Data.Sqlite.SqliteConnection connection, string sql, Mono.Data.Sqlite.SqliteParameter[] parameters) {
			try {
				if (OptionService.Options.EnableOfflineReadWriteLocks) {
					return SQLiteHelper.ExecuteReaderReadLock(connection, sql, parameters);
				} else {
					return SQLiteHelper.ExecuteReader(connection, sql, parameters);
				}
			}
			catch (Mono.Data.Sqlite.SqliteException ex) {
				HandleMalformedFirst(ex, sql, parameters);
				try {
					if (OptionService.Options.EnableOfflineReadWriteLocks) {
						return SQLiteHelper.ExecuteReaderReadLock(connection, sql, parameters);
					} else {
						return SQLiteHelper.ExecuteReader(connection, sql, parameters);
					}

				}
				catch (Mono.Data.Sqlite.SqliteException ex2) {
					if (HandleMalformedSecond(ex2)) { } else {
						throw;
					}
				}
			}
			return null;
		}

		private T ExecuteScalar<T>(string connectionString, string sql, bool rethrow = false) {
			return this.ExecuteScalar<T>(connectionString, sql, null, rethrow);
		}

		/// <summary>
		/// Returns default(T) when an error is swallowed: null for string or long?, and 0 for int.
		/// Upgrade therefore passes rethrow: true.
		/// </summary>
		private T ExecuteScalar<T>(string connectionString, string sql, Mono.Data.Sqlite.SqliteParameter[] parameters, bool rethrow = false) {
			try {
				if (OptionService.Options.EnableOfflineReadWriteLocks) {
					return SQLiteHelper.ExecuteScalarReadLock<T>(connectionString, sql, parameters, true);
				} else {
					return SQLiteHelper.ExecuteScalar<T>(connectionString, sql, parameters, true, true);
				}
			}
			catch (Mono.Data.Sqlite.SqliteException ex) {
				HandleMalformedFirst(ex, sql, parameters);
				try {
					if (OptionService.Options.EnableOfflineReadWriteLocks) {
						return SQLiteHelper.ExecuteScalarReadLock<T>(connectionString, sql, parameters, true);
					} else {
						return SQLiteHelper.ExecuteScalar<T>(connectionString, sql, parameters, true, true);
					}
				}
				catch (Mono.Data.Sqlite.SqliteException ex2) {
					if (HandleMalformedSecond(ex2)) { } else {
						if (rethrow) {
							throw;
						}
					}
				}
			}
			return default(T);
		}

		/// <summary>
		/// Calls SQLiteHelper directly instead of the wrappers, so a failure during repair cannot
		/// loop back into corruption handling.
		/// </summary>
		private void FixMalformed() {
			var connectionString = ConnectionString;

			using (var connection = new Mono.Data.Sqlite.SqliteConnection(connectionString)) {
				var log = new StringBuilder();
				
				try {
					var dataReader = SQLiteHelper.ExecuteReader(connection, "PRAGMA integrity_check", null);
					if (dataReader != null) {
						log.Append("\rPRAGMA integrity_check");
						var first = true;
						while (dataReader.Read()) {
							var result = dataReader.GetString(0);

							if (first) {
								first = false;
								// integrity_check returns a single "ok" row when it finds no
								// problems. Otherwise every returned row describes a problem, and
								// all of them are logged.
								if (result == "ok") {
									// log sample
									// PRAGMA integrity_check...done
									log.AppendLine("...done");

									//No corruption: bypass following rows
									break;
								}
								
								log.AppendLine("\r======================");
							}

							log.AppendLine(dataReader.GetString(0));
						}
						dataReader.Close();
					}
				}
				catch (Exception ex) {
					LogManager.LogSilentError(ex);
				} finally {
					LogManager.LogInfo(log.ToString());
				}

				log.Clear();
				// Reindexing and the vacuum stop at the first failure. The log then shows which
				// steps printed "done" before the error.
				try {
					var sqlTablePrefix = "";
					var sql = "";
					
					sqlTablePrefix = "DatabaseInfo";
					log.Append($"Reindex {sqlTablePrefix}...");
					sql = $"REINDEX {sqlTablePrefix};";
					SQLiteHelper.ExecuteNonQuery(connectionString, sql, false);
					log.AppendLine("done");

					
					sqlTablePrefix = "Properties";
					log.Append($"Reindex {sqlTablePrefix}...");
					sql = $"REINDEX {sqlTablePrefix};";
					SQLiteHelper.ExecuteNonQuery(connectionString, sql, false);
					log.AppendLine("done");

					sqlTablePrefix = "Connections";
					log.Append($"Reindex {sqlTablePrefix}...");
					sql = $"REINDEX {sqlTablePrefix};";
					SQLiteHelper.ExecuteNonQuery(connectionString, sql, false);
					log.AppendLine("done");

					log.Append("Vacuum...");
					SQLiteHelper.ExecuteNonQuery(connectionString, "VACUUM;", false);
					log.AppendLine("done");
				}
				catch (Exception ex) {
					LogManager.LogSilentError(ex);
				} finally {
					LogManager.LogInfo(log.ToString());
				}
			}
		}

		private void HandleMalformedFirst(Mono.Data.Sqlite.SqliteException ex, string sql, Mono.Data.Sqlite.SqliteParameter[] parameters) {
			// Any other error code is left to the caller's retry.
			if (ex.ErrorCode != Mono.Data.Sqlite.SQLiteErrorCode.Corrupt)
				return;

			LogMalformed(ex, sql, parameters);
			FixMalformed();
		}

		private bool HandleMalformedSecond(Mono.Data.Sqlite.SqliteException ex) {
			// Returns false for other errors, so the caller applies its own rethrow rule. true
			// means the file was deleted and recreated, and the caller swallows the error.
			if (ex.ErrorCode != Mono.Data.Sqlite.SQLiteErrorCode.Corrupt)
				return false;

			//Impossible to fix : ClearCache
			var fileName = OfflineFileName;
			LogManager.LogInfo($"Offline file - Database disk image is malformed, trying to delete the file: {fileName}");
			return this.ClearCache();
		}

		private void InitMeta() {
			if (this.metaLoaded)
				return;

			// Makes sure the file and tables exist before the meta is read.
			DoInitialize();

			using (var connection = new Mono.Data.Sqlite.SqliteConnection(ConnectionString)) {
				try {
					var reader = ExecuteReader(connection, "select Version, CacheID from DatabaseInfo;", null);
					if (reader != null) {
						LoadMeta(reader);
					}
				}
				catch (Exception ex) {
					LogManager.LogDebug(ex);
				}
				finally {
					if (OptionService.Options.EnableOfflineReadWriteLocks) {
						SQLiteHelper.ReleaseReadLock();
					}
				}
			}
		}

		private void LoadMeta(Mono.Data.Sqlite.SqliteDataReader dataReader) {
			// metaLoaded is set only when a row exists, so an empty DatabaseInfo is read again on
			// the next call. With several rows, the last one wins.
			while (dataReader.Read()) {
				var value = dataReader.GetValue(0);
				// Anything that is not a byte array, including NULL, becomes a null Version. A
				// NULL CacheID becomes Guid.Empty.
				if (value == DBNull.Value || !(value is byte[]))
					value = null;

				this.Version = (byte[]) value;
				if (dataReader.IsDBNull(1)) {
					this.CacheID = Guid.Empty;
				} else {
					this.CacheID = dataReader.GetGuid(1);
				}

				this.metaLoaded = true;
			}
		}

		private void LogMalformed(Mono.Data.Sqlite.SqliteException ex, string sql, Mono.Data.Sqlite.SqliteParameter[] parameters) {
			LogManager.LogSilentError(ex);

			string paramsAsString = null;
			try {
				// Each parameter becomes a line of four spaces followed by name=value. Values of
				// names containing "username" or "password" are masked unless they are "true" or
				// "false". A null Value makes ToString throw; that is caught, and only the SQL is
				// logged.
				paramsAsString = parameters.IsNullOrEmpty()
					? string.Empty
					: Environment.NewLine + "Parameters (key=value):" + Environment.NewLine + parameters.Select(p=> new{ParameterName= p.ParameterName, 
						Value = p.Value.ToString(), IsSecure = (p.ParameterName.ToLower().Contains("username")||p.ParameterName.ToLower().Contains("password")) && p.Value.ToString().ToLower() != "false" && p.Value.ToString().ToLower() != "true"}).Select(p=> new{ ParameterName=p.ParameterName,
							Value=p.IsSecure ? "********" : p.Value
					}).Select(p=> $"    {p.ParameterName}={p.Value}").Aggregate(string.Empty, (p,n)=> p+Environment.NewLine + n);
			} catch { }

			LogManager.LogInfo(sql + paramsAsString);
		}

		private void Upgrade() {
			var version = DataSource.OfflineVersion;
			var connectionString = ConnectionString;

			// -1 means the schema version is unknown and must be read from the file; rethrow makes
			// a failure stop the upgrade.
			if (version == -1) {
				version = ExecuteScalar<int>(connectionString, "select DatabaseVersion from DatabaseInfo;", rethrow: true);
			}

			// Example with 10 scripts and a stored version of 8: indices 8 (Properties) and 9
			// (VACUUM) run, then DatabaseVersion becomes 10. A failing script throws before the
			// stored version changes, so that script runs again next time.
			for (var i = version; i < upgradeScripts.Count; i++) {
				ExecuteNonQuery(connectionString, upgradeScripts[i], rethrow: true);
			}

			DataSource.OfflineVersion = upgradeScripts.Count;
			// The stored number is written only when scripts actually ran.
			if (version != upgradeScripts.Count) {
				ExecuteNonQuery(connectionString, $"update DatabaseInfo set DatabaseVersion = {upgradeScripts.Count};", rethrow: true);
			}
		}
	}
}
