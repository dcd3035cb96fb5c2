/*
 * Translates between data source types, data provider types and their display names, and reads or
 * rewrites single parameters such as host, user and password inside a connection string. The host,
 * user ID and password name lists link the two halves. GetParamValueFromConnectionString reads the
 * first listed name present. UpdateConnectionStringToNewValue writes through the name already in
 * use or, failing that, a provider-specific default chosen from the list's first entry. Parsing
 * goes through DbConnectionStringBuilder, and parse failures become an empty string rather than an
 * exception. Detection of SqlServerCe is cached after its first check.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using ConnectionStringDataProviderType = Daldevel.RemoteDesktopManager.ConnectionStringDataProviderType;
using ConnectionStringDataSourceType = Daldevel.RemoteDesktopManager.ConnectionStringDataSourceType;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ConnectionStringManager
    {
        public const string DataProviderOdbcDataProviderDisplayName = ".NET Framework Data Provider for ODBC";
        public const string DataProviderOleDBDataProviderDisplayName = ".NET Framework Data Provider for OLE DB";
        public const string DataProviderOracleDataProviderDisplayName = ".NET Framework Data Provider for Oracle";
        public const string DataProviderSqlDataProviderDisplayName = ".NET Framework Data Provider for SQL Server";
        public const string DataSourceAccessDataSourceDisplayName = "Microsoft Access Database File";
        public const string DataSourceOdbcDataSourceDisplayName = "Microsoft ODBC Data Source";
        public const string DataSourceOracleDataSourceDisplayName = "Oracle Database";
        public const string DataSourceSqlDataSourceDisplayName = "Microsoft SQL Server";
        public const string DataSourceSqlFileDataSourceDisplayName = "Microsoft SQL Server Database File";
        private static readonly string sqlCeDataProviderDisplayName = string.Empty;
        private static readonly string sqlCeDataSourceDisplayName = string.Empty;
        /// <summary>
        /// Null until IsSqlCompactInstalled first runs; after that it holds the cached answer for
        /// the rest of the process.
        /// </summary>
        private static bool? isSqlCompactInstalled;

        /// <summary>
        /// The fifth entry is added only when SqlCeDataProviderDisplayName is non-empty.
        /// </summary>
        public static string[] DataProviderDisplayNames
        {
            get
            {
                if (string.IsNullOrEmpty(SqlCeDataProviderDisplayName))
                    return new[] { DataProviderSqlDataProviderDisplayName, DataProviderOracleDataProviderDisplayName, DataProviderOleDBDataProviderDisplayName, DataProviderOdbcDataProviderDisplayName };
                else
                    return new[] { DataProviderSqlDataProviderDisplayName, DataProviderOracleDataProviderDisplayName, DataProviderOleDBDataProviderDisplayName, DataProviderOdbcDataProviderDisplayName, SqlCeDataProviderDisplayName };
            }
        }

        public static string[] DataSourceDisplayNames
        {
            get
            {
                if (string.IsNullOrEmpty(SqlCeDataProviderDisplayName))
                    return new[] { DataSourceSqlDataSourceDisplayName, DataSourceSqlFileDataSourceDisplayName, DataSourceOracleDataSourceDisplayName, DataSourceAccessDataSourceDisplayName, DataSourceOdbcDataSourceDisplayName };
                else
                    return new[] { DataSourceSqlDataSourceDisplayName, DataSourceSqlFileDataSourceDisplayName, DataSourceOracleDataSourceDisplayName, DataSourceAccessDataSourceDisplayName, DataSourceOdbcDataSourceDisplayName };
            }
        }

        /// <summary>
        /// Order matters: lookups return the first listed name found. The first entry is also the
        /// marker GetDefaultParamNameWithDataProviderTypeAndParamName uses to recognise this list.
        /// Each access builds a new array.
        /// </summary>
        public static string[] HostParamNames => new[] { "Host", "Location", "Data Source", "Server", "DSURL", "System", "DataSource", "SRVR" };

        /// <summary>
        /// Probes for the System.Data.SqlServerCe assembly once. A missing assembly or any load
        /// exception counts as not installed, and the result is reused afterwards.
        /// </summary>
        public static bool IsSqlCompactInstalled
        {
            get
            {
                if (!isSqlCompactInstalled.HasValue)
                {
                    try
                    {
                        var sqlCeAssembly = Assembly.LoadWithPartialName("System.Data.SqlServerCe");
                        if (sqlCeAssembly != null)
                        {
                            isSqlCompactInstalled = true;
                        }
                        else
                        {
                            isSqlCompactInstalled = false;
                        }
                    }
                    catch
                    {
                        isSqlCompactInstalled = false;
                    }
                }
                return isSqlCompactInstalled.Value;
            }
        }

        /// <summary>
        /// The first entry identifies this list when a default name is chosen, as with
        /// HostParamNames.
        /// </summary>
        public static string[] PasswordParamNames => new[] { "Password", "Pwd" };

        public static string SqlCeDataProviderDisplayName => sqlCeDataProviderDisplayName;

        /// <summary>
        /// The first entry identifies this list when a default name is chosen, as with
        /// HostParamNames.
        /// </summary>
        public static string[] UserIdParamNames => new[] { "User ID", "User", "UID" };

        public static string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                    return DataProviderSqlDataProviderDisplayName;

                case ConnectionStringDataProviderType.OracleDataProvider:
                    return DataProviderOracleDataProviderDisplayName;

                case ConnectionStringDataProviderType.OleDBDataProvider:
                    return DataProviderOleDBDataProviderDisplayName;

                case ConnectionStringDataProviderType.OdbcDataProvider:
                    return DataProviderOdbcDataProviderDisplayName;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unknown, empty or null names fall back to SqlDataProvider rather than failing, so
        /// callers cannot tell a bad name from the SQL Server provider.
        /// </summary>
        public static ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName)
        {
            if (DataProviderOdbcDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.OdbcDataProvider;

            if (DataProviderSqlDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.SqlDataProvider;

            if (DataProviderOracleDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.OracleDataProvider;

            if (DataProviderOleDBDataProviderDisplayName == displayName)
                return ConnectionStringDataProviderType.OleDBDataProvider;

            return ConnectionStringDataProviderType.SqlDataProvider;
        }

        /// <summary>
        /// Lists the providers able to reach each source, first one first; an unknown source yields
        /// an empty array.
        /// </summary>
        public static ConnectionStringDataProviderType[] GetDataProviderTypesFromDataSource(ConnectionStringDataSourceType sourceType)
        {
            switch (sourceType)
            {
                case ConnectionStringDataSourceType.SqlDataSource:
                    return new[] { ConnectionStringDataProviderType.SqlDataProvider, ConnectionStringDataProviderType.OleDBDataProvider };

                case ConnectionStringDataSourceType.SqlFileDataSource:
                    return new[] { ConnectionStringDataProviderType.SqlDataProvider };

                case ConnectionStringDataSourceType.OracleDataSource:
                    return new[] { ConnectionStringDataProviderType.OracleDataProvider, ConnectionStringDataProviderType.OleDBDataProvider };

                case ConnectionStringDataSourceType.AccessDataSource:
                    return new[] { ConnectionStringDataProviderType.OleDBDataProvider };

                case ConnectionStringDataSourceType.OdbcDataSource:
                    return new[] { ConnectionStringDataProviderType.OdbcDataProvider };

                default:
                    return new ConnectionStringDataProviderType[0];
            }
        }

        /// <summary>
        /// Keeps the order of GetDataProviderTypesFromDataSource. For example, OracleDataSource
        /// gives the Oracle provider name and then the OLE DB one, and an unknown source gives an
        /// empty array.
        /// </summary>
        public static string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType sourceType)
        {
            var providerTypes = GetDataProviderTypesFromDataSource(sourceType);
            var providers = new List<string>();
            providerTypes.ForEach(providerType => providers.Add(GetDataProviderDisplayNameFromType(providerType)));
            return providers.ToArray();
        }

        public static string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType)
        {
            switch (sourceType)
            {
                case ConnectionStringDataSourceType.SqlDataSource:
                    return DataSourceSqlDataSourceDisplayName;

                case ConnectionStringDataSourceType.SqlFileDataSource:
                    return DataSourceSqlFileDataSourceDisplayName;

                case ConnectionStringDataSourceType.OracleDataSource:
                    return DataSourceOracleDataSourceDisplayName;

                case ConnectionStringDataSourceType.AccessDataSource:
                    return DataSourceAccessDataSourceDisplayName;

                case ConnectionStringDataSourceType.OdbcDataSource:
                    return DataSourceOdbcDataSourceDisplayName;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any unmatched name falls back to SqlDataSource, the same way
        /// GetDataProviderTypeFromDisplayName falls back to its SQL Server provider.
        /// </summary>
        public static ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName)
        {
            if (DataSourceAccessDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.AccessDataSource;

            if (DataSourceOdbcDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.OdbcDataSource;

            if (DataSourceOracleDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.OracleDataSource;

            if (DataSourceSqlDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.SqlDataSource;

            if (DataSourceSqlFileDataSourceDisplayName == displayName)
                return ConnectionStringDataSourceType.SqlFileDataSource;

            return ConnectionStringDataSourceType.SqlDataSource;
        }

        /// <summary>
        /// Returns the value of the first name in paramNames that the string contains, in list
        /// order rather than string order; DbConnectionStringBuilder matches keys without regard to
        /// case. Example: "Data Source=a;Server=b" with HostParamNames gives "a", since "Data
        /// Source" precedes "Server" in the list. An empty, unparseable or unmatched string gives
        /// an empty result.
        /// </summary>
        public static string GetParamValueFromConnectionString(string connectionString, IEnumerable<string> paramNames)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return string.Empty;
            }

            try
            {
                var connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (var paramName in paramNames)
                {
                    if (connectionStringBuilder.TryGetValue(paramName, out var paramValue))
                    {
                        return paramValue.ToString();
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// True for connection-string sessions, and for credential entries and groups whose type is
        /// the connection-string kind; null and every other type give false.
        /// </summary>
        public static bool SupportConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Credential:
                    return connection.Credentials.CredentialType == CredentialResolverConnectionType.CredConnString;

                case ConnectionType.Group:
                    return connection.GroupDetails.GroupType == GroupConnectionType.CredConnString;

                case ConnectionType.ConnectionString:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rewrites one parameter, keeping whichever alias the string already uses. paramNames must
        /// be non-empty, and only HostParamNames, UserIdParamNames and PasswordParamNames have
        /// first entries that map to a default name. Any other list with no match returns empty.
        /// Example: an empty string, UserIdParamNames, newValue "sa" and OdbcDataProvider find no
        /// key, pick "Uid" and produce a string holding Uid=sa. An empty newValue removes the
        /// parameter.
        /// </summary>
        public static string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, ConnectionStringDataProviderType providerType)
        {
            // Nothing to remove and nothing to add.
            if (string.IsNullOrEmpty(connectionString) && string.IsNullOrEmpty(newValue))
                return string.Empty;

            var paramName = GetParamNameInConnectionString(connectionString, paramNames);
            if (string.IsNullOrEmpty(paramName))
                paramName = GetDefaultParamNameWithDataProviderTypeAndParamName(providerType, paramNames[0]);
            if (string.IsNullOrEmpty(paramName))
                return string.Empty;

            return SetParamValueInConnectionString(connectionString, paramName, newValue);
        }

        /// <summary>
        /// SQL Server and Oracle use "Data Source", OLE DB and ODBC use "Server", and unknown types
        /// get "Data Source".
        /// </summary>
        private static string GetDefaultHostParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                case ConnectionStringDataProviderType.OracleDataProvider:
                    return "Data Source";

                case ConnectionStringDataProviderType.OleDBDataProvider:
                case ConnectionStringDataProviderType.OdbcDataProvider:
                    return "Server";

                default:
                    return "Data Source";
            }
        }

        /// <summary>
        /// Recognises which list the caller passed by comparing paramName with each list's first
        /// entry, which is why those entries must stay first. Any other name yields empty.
        /// </summary>
        private static string GetDefaultParamNameWithDataProviderTypeAndParamName(ConnectionStringDataProviderType providerType, string paramName)
        {
            if (paramName == HostParamNames[0])
                return GetDefaultHostParamNameForDataProviderType(providerType);
            if (paramName == UserIdParamNames[0])
                return GetDefaultUserIdParamNameForDataProviderType(providerType);
            if (paramName == PasswordParamNames[0])
                return GetDefaultPasswordParamNameForDataProviderType(providerType);

            return string.Empty;
        }

        private static string GetDefaultPasswordParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                case ConnectionStringDataProviderType.OracleDataProvider:
                    return "Password";

                case ConnectionStringDataProviderType.OleDBDataProvider:
                case ConnectionStringDataProviderType.OdbcDataProvider:
                    return "Pwd";

                default:
                    return "Password";
            }
        }

        /// <summary>
        /// These names differ in case from the UserIdParamNames entries. DbConnectionStringBuilder
        /// matches keys without regard to case, so they address the same parameter.
        /// </summary>
        private static string GetDefaultUserIdParamNameForDataProviderType(ConnectionStringDataProviderType providerType)
        {
            switch (providerType)
            {
                case ConnectionStringDataProviderType.SqlDataProvider:
                case ConnectionStringDataProviderType.OracleDataProvider:
                    return "User Id";

                case ConnectionStringDataProviderType.OleDBDataProvider:
                case ConnectionStringDataProviderType.OdbcDataProvider:
                    return "Uid";

                default:
                    return "User Id";
            }
        }

        /// <summary>
        /// Performs the same lookup as GetParamValueFromConnectionString but returns which alias is
        /// present. An update then writes back under that name instead of adding a second spelling.
        /// </summary>
        private static string GetParamNameInConnectionString(string connectionString, IEnumerable<string> paramNames)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return string.Empty;
            }

            try
            {
                var connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (var paramName in paramNames)
                {
                    if (connectionStringBuilder.ContainsKey(paramName))
                    {
                        return paramName;
                    }
                }
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Removes the key first and adds it back only with a non-empty value, so an empty newValue
        /// deletes the parameter. The builder then rebuilds the whole string from its parsed
        /// entries. A string that fails to parse, or a key the builder rejects, yields an empty
        /// string instead of the original.
        /// </summary>
        private static string SetParamValueInConnectionString(string connectionString, string paramName, string newValue)
        {
            // Null becomes empty so the builder starts with no entries.
            if (string.IsNullOrEmpty(connectionString))
                connectionString = string.Empty;

            try
            {
                var connectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                if (connectionStringBuilder.ContainsKey(paramName))
                {
                    connectionStringBuilder.Remove(paramName);
                    if (!string.IsNullOrEmpty(newValue))
                        connectionStringBuilder.Add(paramName, newValue);
                    return connectionStringBuilder.ConnectionString;
                }
                else
                {
                    if (!string.IsNullOrEmpty(newValue))
                        connectionStringBuilder.Add(paramName, newValue);
                    return connectionStringBuilder.ConnectionString;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
