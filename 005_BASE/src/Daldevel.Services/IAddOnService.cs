using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// The interface of the AddOn service
    /// </summary>
    public interface IAddOnService : IService
    {
        /// <summary>
        /// Add on name given its id
        /// </summary>
        /// <param name="addOnID">The add on identifier.</param>
        /// <returns>Name of the add-on.</returns>
        string AddOnName(string addOnID);

        /// <summary>
        /// Decrypt the value with an AddOn 
        /// </summary>
        /// <param name="encryptedValue">The encrypted value.</param>
        /// <param name="addOnID">The add on identifier.</param>
        /// <returns>The decrypted value.</returns>
        string Decrypt(string encryptedValue, string addOnID);

        /// <summary>
        /// Encrypt the value with an AddOn
        /// </summary>
        /// <param name="addOnID">The add on identifier.</param>
        /// <param name="value">The value.</param>
        /// <returns>The encrypted value.</returns>
        string Encrypt(string value, string addOnID);

        /// <summary>
        /// Determines whether the specified connection is missing add on.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>
        ///   <c>true</c> if the specified connection is missing add on; otherwise, <c>false</c>.
        /// </returns>
        bool IsMissingAddOn(Connection connection);
    }
}
