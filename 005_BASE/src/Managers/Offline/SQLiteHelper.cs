using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Daldevel.Utils;
using Mono.Data.Sqlite;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// SQLite access through Mono.Data.Sqlite (native library: the system's libsqlite3).
    /// The system library has no encryption codec (sqlite3_key): when it is missing, a password in a connection
    /// string cannot be applied; <see cref="IsEncryptionSupported"/> tells, and <see cref="Normalize"/> leaves the
    /// password out so that the file still opens (the offline cache) while <see cref="SetPassword"/> refuses to
    /// create a file that would claim to be protected.
    /// </summary>
    public static class SQLiteHelper
    {
        /// <summary>
        /// Recursion is allowed so that a thread already holding the read lock (for instance behind
        /// an open reader) can take it again. Such a thread still cannot take the write lock:
        /// ReaderWriterLockSlim throws instead.
        /// </summary>
        private static readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// Null until the first probe; after that the result is reused for the rest of the process.
        /// </summary>
        private static bool? encryptionSupported;

        /// <summary>
        /// In seconds. It is applied to every command this class creates, so a change only affects
        /// commands created afterwards.
        /// </summary>
        public static int CommandTimeout { get; set; } = 30;

        /// <summary>True when the native SQLite library can encrypt (has sqlite3_key).</summary>
        public static bool IsEncryptionSupported
        {
            get
            {
                if (encryptionSupported == null)
                {
                    // Two threads reading at once may both probe; each stores the answer for the
                    // same library lookup.
                    encryptionSupported = HasNativeKeyFunction();
                }

                return encryptionSupported.Value;
            }
        }

        public static void ChangePassword(string connectionString, SecureString password)
        {
            // A null password becomes the empty string.
            string newPassword = password == null ? string.Empty : password.FromSecureString();
            // Without the codec nothing is changed: a non-empty password is only logged, never
            // applied.
            if (!IsEncryptionSupported)
            {
                if (!string.IsNullOrEmpty(newPassword))
                {
                    LogManager.LogDebug("SQLite: the system library cannot encrypt, the file stays without password.");
                }

                return;
            }

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                connection.ChangePassword(newPassword);
            }
        }

        /// <summary>True when the file exists and already holds the DatabaseInfo table.</summary>
        public static bool DatabaseExists(string fileName, string connectionString)
        {
            // An empty file would open as an empty database, so a zero length counts as no
            // database without opening it.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName) || new FileInfo(fileName).Length == 0)
            {
                return false;
            }

            try
            {
                // rethrow is true so that a failure reaches the catch below and is logged there,
                // and logError is false so it is not logged twice.
                long? count = ExecuteScalar<long?>(connectionString, "select count(*) from sqlite_master where type = 'table' and name = 'DatabaseInfo';", null, true, false);
                // A null count compares as false.
                return count > 0;
            }
            catch (Exception ex)
            {
                LogManager.LogDebug(ex);
                return false;
            }
        }

        public static int ExecuteNonQuery(string connectionString, string sql, bool rethrow)
        {
            return ExecuteNonQuery(connectionString, sql, null, rethrow);
        }

        public static int ExecuteNonQuery(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow)
        {
            try
            {
                using (var connection = new SqliteConnection(Normalize(connectionString)))
                {
                    connection.Open();
                    using (SqliteCommand command = CreateCommand(connection, sql, parameters))
                    {
                        return command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                if (rethrow)
                {
                    throw;
                }

                LogManager.LogDebug(ex);
                return -1;
            }
        }

        public static int ExecuteNonQueryWriteLock(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow)
        {
            // Writers exclude every read taken through the lock methods here; the plain Execute
            // methods take no lock.
            Lock.EnterWriteLock();
            try
            {
                return ExecuteNonQuery(connectionString, sql, parameters, rethrow);
            }
            finally
            {
                Lock.ExitWriteLock();
            }
        }

        /// <summary>Runs a query on an open (or openable) connection; the reader closes the connection when closed.</summary>
        public static SqliteDataReader ExecuteReader(SqliteConnection connection, string sql, SqliteParameter[] parameters)
        {
            // A connection string can only be changed while closed, so the password is stripped
            // only before opening. An already open connection is used as it is.
            if (connection.State != ConnectionState.Open)
            {
                connection.ConnectionString = Normalize(connection.ConnectionString);
                connection.Open();
            }

            SqliteCommand command = CreateCommand(connection, sql, parameters);
            // Closing or disposing the reader closes the connection too.
            return command.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>As <see cref="ExecuteReader"/> under the read lock; the caller calls <see cref="ReleaseReadLock"/>.</summary>
        public static SqliteDataReader ExecuteReaderReadLock(SqliteConnection connection, string sql, SqliteParameter[] parameters)
        {
            // The read lock stays held after the reader is returned. ReleaseReadLock must run on
            // this same thread, since the lock belongs to the thread that took it.
            Lock.EnterReadLock();
            return ExecuteReader(connection, sql, parameters);
        }

        public static T ExecuteScalar<T>(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow, bool logError)
        {
            try
            {
                using (var connection = new SqliteConnection(Normalize(connectionString)))
                {
                    connection.Open();
                    using (SqliteCommand command = CreateCommand(connection, sql, parameters))
                    {
                        // ExecuteScalar gives null when there is no row and DBNull for a NULL
                        // value; both become default(T).
                        return ConvertValue<T>(command.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    LogManager.LogDebug(ex);
                }

                if (rethrow)
                {
                    throw;
                }

                // default(T) is also what a NULL result gives, so without rethrow a failure looks
                // like an empty answer.
                return default(T);
            }
        }

        public static T ExecuteScalarReadLock<T>(string connectionString, string sql, SqliteParameter[] parameters, bool rethrow)
        {
            Lock.EnterReadLock();
            try
            {
                return ExecuteScalar<T>(connectionString, sql, parameters, rethrow, true);
            }
            finally
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>Takes the password out of a connection string when the native library cannot encrypt.</summary>
        public static string Normalize(string connectionString)
        {
            // With the codec the string passes through unchanged, password included.
            if (IsEncryptionSupported || string.IsNullOrEmpty(connectionString))
            {
                return connectionString;
            }

            var builder = new SqliteConnectionStringBuilder(connectionString);
            if (builder.ContainsKey("Password"))
            {
                builder.Remove("Password");
            }

            return builder.ConnectionString;
        }

        public static void PrepareDbCommand(IDbCommand command)
        {
            command.CommandTimeout = CommandTimeout;
        }

        public static void ReleaseReadLock()
        {
            // The check makes a call without a held read lock harmless; with recursion, each call
            // releases one level only.
            if (Lock.IsReadLockHeld)
            {
                Lock.ExitReadLock();
            }
        }

        /// <summary>Applies the connection string's password to a new database file.</summary>
        public static void SetPassword(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            string password = builder.ContainsKey("Password") ? builder.Password : null;
            // For an empty password, or when the library cannot encrypt, nothing happens and the
            // file is created without protection.
            if (string.IsNullOrEmpty(password) || !IsEncryptionSupported)
            {
                return;
            }

            // The file is opened without the password, and the key is then set on it through
            // ChangePassword.
            builder.Remove("Password");
            using (var connection = new SqliteConnection(builder.ConnectionString))
            {
                connection.Open();
                connection.ChangePassword(password);
            }
        }

        public static T ConvertValue<T>(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return default(T);
            }

            // Nullable targets convert to their underlying type. For example, a SQLite integer
            // (long 5) asked for as int? becomes int 5 through Convert.ChangeType below.
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsInstanceOfType(value))
            {
                return (T)value;
            }

            if (target == typeof(Guid))
            {
                // A Guid may be stored either as a 16-byte blob or as text.
                return (T)(object)(value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString()));
            }

            if (target == typeof(DateTime))
            {
                // RoundtripKind keeps the kind (UTC, local, unspecified) that the text carries.
                return (T)(object)DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            if (target == typeof(string))
            {
                // Blobs are read as UTF-8 text.
                return (T)(object)(value is byte[] data ? System.Text.Encoding.UTF8.GetString(data) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            if (target.IsEnum)
            {
                // Enum.Parse accepts a member name or numeric text, so both forms convert.
                return (T)Enum.Parse(target, value.ToString());
            }

            // Invariant culture, so that a text such as "1.5" converts the same under every user
            // locale.
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, SqliteParameter[] parameters)
        {
            var command = new SqliteCommand(sql, connection);
            PrepareDbCommand(command);
            if (parameters != null)
            {
                foreach (SqliteParameter parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }
            }

            return command;
        }

        private static bool HasNativeKeyFunction()
        {
            IntPtr handle = IntPtr.Zero;
            foreach (string name in new[] { "libsqlite3.so.0", "libsqlite3.so", "sqlite3" })
            {
                try
                {
                    handle = dlopen(name, 2);
                }
                catch (Exception)
                {
                    // If dlopen itself cannot be called (libdl.so.2 absent), encryption counts as
                    // unsupported and the other names are not tried.
                    return false;
                }

                if (handle != IntPtr.Zero)
                {
                    break;
                }
            }

            if (handle == IntPtr.Zero)
            {
                return false;
            }

            // Only the presence of the symbol decides; the library handle stays open.
            return dlsym(handle, "sqlite3_key") != IntPtr.Zero;
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);
    }
}
