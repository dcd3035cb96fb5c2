namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// The Interface for ConnectionString Service.
    /// </summary>
    /// <remarks>
    /// This service manages connection strings for Data Sources.
    /// </remarks>
    public interface IConnectionStringService : IService
    {
        /// <summary>
        /// Gets the available parameters for the UserId of the connection string.
        /// </summary>
        /// <value>The user identifier parameter names.</value>
        string[] UserIdParamNames { get; }


        /// <summary>
        /// Gets the available parameters for the password of the connection string.
        /// </summary>
        /// <value>The password parameter names.</value>
        string[] PasswordParamNames { get; }

        /// <summary>
        /// Gets the available display names for the datasource of the connection string.
        /// </summary>
        /// <value>The data source display names.</value>
        string[] DataSourceDisplayNames { get; }

        /// <summary>
        /// Gets the available display names for the data provider of the connection string.
        /// </summary>
        /// <value>The data provider display names.</value>
        string[] DataProviderDisplayNames { get; }

        /// <summary>
        /// Gets the data source type from display name.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <returns>ConnectionStringDataSourceType.</returns>
        ConnectionStringDataSourceType GetDataSourceTypeFromDisplayName(string displayName);

        /// <summary>
        /// Gets the data provider type from display name.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <returns>ConnectionStringDataProviderType.</returns>
        ConnectionStringDataProviderType GetDataProviderTypeFromDisplayName(string displayName);

        /// <summary>
        /// Gets the data source display name from a type.
        /// </summary>
        /// <param name="sourceType">Connection String Source Type</param>
        /// <returns>string</returns>
        string GetDataSourceDisplayNameFromType(ConnectionStringDataSourceType sourceType);

        /// <summary>
        /// Gets the data provider dsplay name from a type.
        /// </summary>
        /// <param name="providerType">The provider type.</param>
        /// <returns>System.String.</returns>
        string GetDataProviderDisplayNameFromType(ConnectionStringDataProviderType providerType);

        /// <summary>
        /// Get the list of providers to subscribe from a source.
        /// </summary>
        /// <param name="sourceType">
        /// Connection String Source Type which determines the subset of providers.
        /// </param>
        /// <returns>A list of Data Providers display names.</returns>
        string[] GetDataProvidersDisplayNamesFromDataSource(ConnectionStringDataSourceType sourceType);

        /// <summary>
        /// Gets the updated value in the connection string for parameters specified.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="paramNames">Array of param names to updates in the connection string.</param>
        /// <param name="newValue">The new value to set the parameter.</param>
        /// <param name="providerType">The Provider Type of the connection string.</param>
        /// <returns>The updated connection string.</returns>
        string UpdateConnectionStringToNewValue(string connectionString, string[] paramNames, string newValue, Daldevel.RemoteDesktopManager.ConnectionStringDataProviderType providerType);
    }
}
