/*
 * Serves connection-string lookups and edits through IConnectionStringService by passing every
 * property and method except ServiceName, unchanged, to the static ConnectionStringManager. The
 * class has no fields, so every instance gives the same answers, and any change in behaviour has
 * to be made in the manager rather than here.
 */
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class ConnectionStringService : IConnectionStringService, IService
    {
        #region Properties

        /// <summary>
        /// Each of these display-name and parameter-name arrays is fetched from the manager on
        /// every read. Two reads are two separate manager calls.
        /// </summary>
        public string[] DataProviderDisplayNames => ConnectionStringManager.DataProviderDisplayNames;

        public string[] DataSourceDisplayNames => ConnectionStringManager.DataSourceDisplayNames;

        public string[] PasswordParamNames => ConnectionStringManager.PasswordParamNames;

        public string[] UserIdParamNames => ConnectionStringManager.UserIdParamNames;

        #endregion Properties

        #region IService Implementation

        /// <summary>
        /// A fixed literal that does not follow the class name, so renaming the class leaves this
        /// value as it is.
        /// </summary>
        public string ServiceName { get { return "ConnectionStringService"; } }

        #endregion IService Implementation

        #region ConnectionStringService Implementation

        public string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType)
        {
            return ConnectionStringManager.GetDataProviderDisplayNameFromType(providerType);
        }

        public ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName)
        {
            return ConnectionStringManager.GetDataProviderTypeFromDisplayName(displayName);
        }

        public string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType dataSourceType)
        {
            return ConnectionStringManager.GetDataProvidersDisplayNamesFromDataSource(dataSourceType);
        }
        public string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType)
        {
            return ConnectionStringManager.GetDataSourceDisplayNameFromType(sourceType);
        }

        public ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName)
        {
            return ConnectionStringManager.GetDataSourceTypeFromDisplayName(displayName);
        }

        /// <summary>
        /// All four arguments go to the manager in the same order, and its returned string is
        /// handed back as it is.
        /// </summary>
        public string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, ConnectionStringDataProviderType providerType)
        {
            return ConnectionStringManager.UpdateConnectionStringToNewValue(connectionString, paramNames, newValue, providerType);
        }

        #endregion ConnectionStringService Implementation

    }
}
