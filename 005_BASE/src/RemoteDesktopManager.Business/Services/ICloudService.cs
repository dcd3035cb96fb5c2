using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.IdentityModel;
    using Daldevel.RemoteDesktopManager.RDMOProxy;

    /// <summary>
    /// The service interface of the cloud.
    /// </summary>
    public interface ICloudService : IService
    {
        /// <summary>
        /// Creates the authentication context.
        /// </summary>
        DaldevelAuthenticationContext CreateAuthenticationContext();

        /// <summary>
        /// Creates the authentication context.
        /// </summary>
        DaldevelAuthenticationContext CreateAuthenticationContextWindowless();

        /// <summary>
        /// Creates the web client.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="userName">Name of the user.</param>
        /// <returns>The IRDMOClient.</returns>
        IRDMOClient CreateWebClient(ICloudDataSource dataSource, string userName);

        /// <summary>
        /// Gets the login parameters' client ID.
        /// </summary>
        /// <returns>The clientID.</returns>
        string GetLoginParametersClientID();
    }
}
