/*
 * Carries one stored connection row from its encrypted Value, through decrypted XML in Data, to a
 * deserialized Connection, and offers static helpers that process whole lists of rows.
 * DecryptAndDeserializeData decrypts every row, in parallel unless the DisableMultiThreadLoading
 * option is set, then hands the list to DeserializeData. That method tries one batch pass and
 * falls back to deserializing row by row if any row fails. The counts and SecurityGroup are copied
 * into the Connection when it is assigned, so they must be set first. Dispose clears Value, Data
 * and Connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    public class DatabaseConnectionInformation : IDisposable
    {
        private Connection connection;
        private ISecurityProvider securityProvider;

        /// <summary>
        /// Returns its input unchanged; DecryptData passes Value through it before handing it to
        /// the security provider.
        /// </summary>
        private static string DecryptWithEncryptionConfig(string value, BaseConnectionDataSource dataSource)
        {            
            return value;
        }

        public int AttachmentCount { get; set; }

        public int AttachmentPrivateCount { get; set; }

        /// <summary>
        /// Runs after the parallel pass and decrypts again, one row at a time, every row whose Data
        /// is still empty or holds a character not allowed in XML; the parallel pass swallows
        /// failures, so this gives those rows a second try.
        /// </summary>
        private static void VerifyDecryption(BaseConnectionDataSource dataSource, IEnumerable<DatabaseConnectionInformation> connections)
        {
            connections.Where(c => string.IsNullOrEmpty(c.Data) || c.Data.ContainsInvalidXmlChar()).ForEach(c => c.DecryptData(dataSource));
        }

        /// <summary>
        /// Assigning a non-null Connection copies SecurityGroup, when it has a value, and the four
        /// counts into it; values set on this object afterwards are not copied. Null is stored
        /// without copying anything.
        /// </summary>
        public Connection Connection
        {
            get => connection;
            set
            {
                connection = value;
                if (connection == null)
                    return;

                if (SecurityGroup != null)
                    connection.SecurityGroup = SecurityGroup.Value;

                connection.Stats.AttachmentCount = AttachmentCount;
                connection.Stats.AttachmentPrivateCount = AttachmentPrivateCount;
                connection.Stats.TodoOpenCount = TodoOpenCount;
                connection.Stats.HandbookCount = HandbookCount;
            }
        }

        public Guid ConnectionID { get; set; }

        public string Data { get; set; }

        public int HandbookCount { get; set; }

        public object Object { get; set; }

        public string RepositoryID { get; set; }

        public Guid? SecurityGroup { get; set; }

        /// <summary>
        /// Falls back to the shared SecurityProviderManager.Provider whenever no provider was set
        /// on this row.
        /// </summary>
        public ISecurityProvider SecurityProvider { get => securityProvider ?? SecurityProviderManager.Provider; set => securityProvider = value; }

        public int TodoOpenCount { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Returns null for a null list. The list is materialized once, so the parallel pass and
        /// the verification pass enumerate the same items, and the stopwatch records the row count.
        /// </summary>
        public static Connection[] DecryptAndDeserializeData(BaseConnectionDataSource dataSource, IEnumerable<DatabaseConnectionInformation> connections)
        {
            using (var watch = DebugStopwatchManager.Create($"DecryptData"))
            {
                if (connections == null)
                    return null;
                
                connections = connections.ToList();
                watch.Count = connections.Count();

                if (!OptionManager.Options.DisableMultiThreadLoading)
                {
                    Parallel.ForEach(connections, c => { DecryptData(dataSource, c); });
                    VerifyDecryption(dataSource, connections);
                }
                else
                {
                    connections.ForEach(c => c.DecryptData(dataSource));
                }
            }

            return DeserializeData(connections);
        }

        /// <summary>
        /// Null rows are skipped. With the default allowFail of false, a row that fails to decrypt
        /// keeps its old Data instead of throwing out of Parallel.ForEach.
        /// </summary>
        public static void DecryptData(BaseConnectionDataSource dataSource, DatabaseConnectionInformation item, bool allowFail = false)
        {
            if (item == null)
                return;

            item.DecryptData(dataSource, allowFail);
        }

        public static void DeserializeData(DatabaseConnectionInformation item, bool throwException)
        {
            if (item == null)
                return;

            item.DeserializeData(throwException);
        }

        /// <summary>
        /// Batch path: each row's Data is deserialized, RepositoryID is stamped onto the results
        /// when not null, and the results are indexed by ID to give each row its Connection. Any
        /// row that fails to parse ends the batch, and the row-by-row fallback below runs instead.
        /// </summary>
        public static Connection[] DeserializeData(IEnumerable<DatabaseConnectionInformation> connections)
        {
            using (var watch = DebugStopwatchManager.Create($"DeserializeData"))
            {
                if (connections == null)
                    return null;

                connections = connections.ToList();

                bool multiThread = !OptionManager.Options.DisableMultiThreadLoading;

                var csds = new List<Connection>();
                try
                {
                    bool ok = true;

                    foreach (var c in connections)
                    {
                        // One row can yield several Connection objects; isok reports whether this
                        // row parsed.
                        var csd = SerializationManager.LoadObjectFromString<Connection>(new[] {c.Data}, out bool isok, true);

                        if (isok == false)
                        {
                            ok = false;
                            break;
                        }

                        if (c.RepositoryID != null)
                        {
                            foreach (var c2 in csd)
                            {
                                c2.RepositoryID = c.RepositoryID;
                            }
                        }

                        csds.AddRange(csd);
                    }

                    if (ok)
                    {
                        Dictionary<Guid, Connection> dictrescsds;
                        try
                        {
                            // ToDictionary throws ArgumentException on a repeated ID; the catch
                            // keeps the first Connection per ID and logs the repeated IDs.
                            // Example: IDs A, B, A give the map A to the first A and B to B, and
                            // log A.
                            dictrescsds = csds.ToDictionary(r => r.ID, r => r);
                        }
                        catch (ArgumentException)
                        {
                            var lookup = csds.ToLookup(r => r.ID, r => r);
                            var duplicateKeys = lookup
                                .Where(l => l.Count() > 1)
                                .Select(t => t.First().ID.ToString())
                                .Aggregate((p, n) => p + Environment.NewLine + n);

                            LogManager.LogDebug("Duplicate ID" + Environment.NewLine + duplicateKeys);

                            dictrescsds = lookup.ToDictionary(l => l.Key, t => t.First());
                        }

                        // A row whose ConnectionID has no match gets a null Connection. The
                        // returned array still holds every parsed Connection, repeated IDs
                        // included.
                        connections.ForEach(c => c.Connection = dictrescsds.ContainsKey(c.ConnectionID) ? dictrescsds[c.ConnectionID] : null);

                        watch.Count = csds.Count;
                        return csds.ToArray();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the batch, including one thrown while assigning rows, is
                    // logged silently, and the fallback runs.
                    LogManager.LogSilentError(ex);
                }


                //Fallback method
                LogManager.LogDebug($"Failed to deserialize in a single batch.");

                if (multiThread)
                {
                    // The parallel pass swallows errors. Rows still without a Connection are then
                    // retried one at a time with throwException false, so their errors get logged.
                    Parallel.ForEach(connections, c =>
                    {
                        try
                        {
                            DeserializeData(c, true);
                        }
                        catch
                        {
                        }
                    });

                    connections
                        .Where(c => c.Connection == null)
                        .ForEach(c => DeserializeData(c, false));
                }
                else
                {
                    connections.ForEach(c => c.DeserializeData());
                }

                // Only rows with a Connection are returned; on this path RepositoryID is copied
                // even when it is null.
                csds = connections
                    .Where(c => c.Connection != null)
                    .ForEach(c => c.Connection.RepositoryID = c.RepositoryID)
                    .Select(c => c.Connection)
                    .ToList();

                watch.Count = csds.Count;
                return csds.ToArray();
            }
        }

        /// <summary>
        /// On failure Data keeps its previous value. An error message appears only at Debug level,
        /// and the exception propagates only when allowFail is true.
        /// </summary>
        public void DecryptData(BaseConnectionDataSource dataSource, bool allowFail = false)
        {
            try
            {
                Data = SecurityProvider.Decrypt(dataSource, ConnectionID,
                    DecryptWithEncryptionConfig(Value, dataSource));
            }
            catch
            {
                if (OptionManager.Options.IsDebugLevel(DebugLevel.Debug))
                {
                    UIManager.ShowErrorMessage(MsgResources.UnableToReadTheConnectionData);
                }

                if (allowFail)
                    throw;
            }
        }

        /// <summary>
        /// Empty Data leaves Connection untouched. A first parse failure is retried once with the
        /// byte order mark removed; a second failure is rethrown when throwException is true and
        /// logged otherwise.
        /// </summary>
        public void DeserializeData(bool throwException = false)
        {
            if (string.IsNullOrEmpty(Data))
                return;

            try
            {
                try
                {
                    Connection = SerializationManager.LoadObjectFromString<Connection>(Data);
                }
                catch
                {
                    Connection = SerializationManager.LoadObjectFromString<Connection>(Data.RemoveBOM());
                }
            }
            catch (Exception ex)
            {
                if (throwException)
                    throw;

                LogManager.LogSilentError(ex);
            }
        }

        public void Dispose()
        {
            Data = string.Empty;
            Value = string.Empty;
            // Setting Connection to null takes the setter's early return, so nothing is copied.
            Connection = null;
        }
    }
}
