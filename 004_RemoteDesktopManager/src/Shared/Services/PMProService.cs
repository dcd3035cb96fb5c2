using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a PMPro service.
    /// </summary>
    public class PMProService : IPMProService
    {
        #region Methods Public
        /// <summary>
        /// Gets the name of the account.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The account name.</returns>
        public string GetAccountName(CredentialsConnection connection)
        {
            // The connection is passed through unchanged, so null handling is whatever
            // PMProManager does.
            return PMProManager.GetAccountName(connection);
        }
        /// <summary>
        /// Gets the password.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The password.</returns>
        public string GetPassword(CredentialsConnection connection)
        {
            // The password comes back as a plain string from the manager; this class neither
            // caches nor clears it.
            return PMProManager.GetPassword(connection);
        }
        /// <summary>
        /// Resolve Local Token if exists
        /// </summary>
        /// <param name="storedToken">Stored token</param>
        /// <returns>If contain Password attribute, return the password</returns>
        public string ResolveLocalToken(string storedToken)
        {
            // The token is forwarded as given, and an empty or null token is handled only by the
            // manager.
            return PMProManager.ResolveLocalToken(storedToken);
        }
        #endregion

        #region Properties Public

        /// <summary>
        /// Gets the name of the service.
        /// </summary>
        /// <value>The name of the service.</value>
        public string ServiceName
        {
            get
            {
                // This is a constant, so renaming the class leaves it unchanged.
                return "PMProService";
            }
        }

        #endregion
    }
}
