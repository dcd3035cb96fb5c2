/*
 * Runs server-level MySQL statements: it creates a schema under a quoted name, checks whether a
 * schema exists, runs a multi-statement script on one open connection, and tests that a schema
 * holds the DatabaseInfo table.
 */
using System;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>Server-level MySQL/MariaDB operations (schemas, scripts) used when creating a data source.</summary>
    public static class MySQLHelper
    {
        public static void CreateSchema(string schema, string connectionString)
        {
            ExecuteNonQuery("CREATE DATABASE " + QuoteName(schema) + " CHARACTER SET utf8mb4", connectionString);
        }

        /// <summary>Runs a script (statements ending with ';' at line ends) on one connection.</summary>
        public static int ExecuteNonQuery(string script, string connectionString)
        {
            int total = 0;
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // The script is cut at each ';' that ends a line, with the spaces and blank lines
                // after it. For example, "USE `x`;" then "CREATE TABLE t (...);" on the next line
                // gives "USE `x`", "CREATE TABLE t (...)" and an empty piece that is skipped. All
                // pieces run on the same connection, so a USE carries over to the statements after
                // it.
                foreach (string statement in Regex.Split(script ?? string.Empty, @";\s*\r?\n"))
                {
                    string sql = statement.Trim().TrimEnd(';').Trim();
                    if (sql.Length == 0)
                    {
                        continue;
                    }

                    using (var command = new MySqlCommand(sql, connection))
                    {
                        // Negative counts add nothing to the total.
                        total += Math.Max(0, command.ExecuteNonQuery());
                    }
                }
            }

            return total;
        }

        public static string QuoteName(string name)
        {
            // Backticks inside the name are doubled, so a`b becomes `a``b`, and null gives an
            // empty quoted name.
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        public static bool SchemaExists(string schema, string connectionString)
        {
            using (var connection = new MySqlConnection(connectionString))
            using (var command = new MySqlCommand("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name", connection))
            {
                // The schema name is passed as a parameter, not pasted into the SQL.
                command.Parameters.AddWithValue("@name", schema);
                connection.Open();
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>Opens the schema and reads its tables: null when it works, else the error message.</summary>
        public static string TestSchemaConnection(string connectionString)
        {
            try
            {
                using (var connection = new MySqlConnection(connectionString))
                using (var command = new MySqlCommand("SELECT DatabaseVersion FROM DatabaseInfo", connection))
                {
                    connection.Open();
                    command.ExecuteScalar();
                }

                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
