using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Represents a PrivateKey service.
    /// </summary>
    public class PrivateKeyService : IPrivateKeyService
    {
        #region Methods Public
        /// <summary>
        /// Applies the private key.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public void ApplyPrivateKey(Connection connection)
        {
            // The connection is handed to the manager as is; any change it makes is on that same
            // object.
            PrivateKeyManager.ApplyPrivateKey(connection);
        }
        /// <summary>
        /// Resolves the private key.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>The data private key.</returns>
        public DataPrivateKey ResolvePrivateKey(Connection connection)
        {
            // The key is resolved by the manager for the given connection; this class keeps no
            // result.
            return PrivateKeyManager.ResolvePrivateKey(connection);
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
                return "PrivateKeyService";
            }
        }

        #endregion
    }
}
