/*
 * Runs setup work against SQL Server through short-lived connections. DatabaseExists and
 * CreateDatabase go through MasterConnectionString, so the target database need not exist yet.
 * ExecuteNonQuery runs its script in whatever database the given connection string names.
 */
using System;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Daldevel.Utils
{
    // SQL Server helpers: the database named in the connection string is left aside for the server-level calls.
    public static class SqlClientUtils
    {
        public static bool DatabaseExists(string databaseName, string connectionString)
        {
            using (var connection = new SqlConnection(MasterConnectionString(connectionString)))
            using (var command = new SqlCommand("SELECT DB_ID(@name)", connection))
            {
                // DB_ID returns NULL for an unknown name, which arrives as DBNull; the name goes
                // in as a parameter, not into the SQL text.
                command.Parameters.AddWithValue("@name", databaseName);
                connection.Open();
                object id = command.ExecuteScalar();
                return id != null && id != DBNull.Value;
            }
        }

        public static void CreateDatabase(string databaseName, string connectionString)
        {
            using (var connection = new SqlConnection(MasterConnectionString(connectionString)))
            using (var command = new SqlCommand("CREATE DATABASE " + QuoteName(databaseName), connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        // Runs a script; "GO" lines split it into batches as in SQL Server tools.
        public static int ExecuteNonQuery(string script, string connectionString)
        {
            int total = 0;
            using (var connection = new SqlConnection(connectionString))
            {
                // One connection serves every batch, so SET options and temporary tables from one
                // batch stay visible to the next.
                connection.Open();
                // The multiline, case-insensitive pattern matches a line holding only GO,
                // optionally followed by a -- comment. A null script yields one blank batch, which
                // is skipped, so the total is 0.
                foreach (string batch in Regex.Split(script ?? string.Empty, @"^\s*GO\s*(?:--.*)?$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (string.IsNullOrWhiteSpace(batch))
                    {
                        continue;
                    }

                    using (var command = new SqlCommand(batch, connection))
                    {
                        // 0 means no command timeout.
                        command.CommandTimeout = 0;
                        // ExecuteNonQuery returns -1 for batches that report no row count, such as
                        // DDL, so Max keeps them from lowering the total.
                        total += Math.Max(0, command.ExecuteNonQuery());
                    }
                }
            }

            return total;
        }

        private static string MasterConnectionString(string connectionString)
        {
            return new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master" }.ConnectionString;
        }

        private static string QuoteName(string name)
        {
            // "]" is doubled inside the brackets, so "a]b" becomes "[a]]b]" and null becomes "[]".
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
