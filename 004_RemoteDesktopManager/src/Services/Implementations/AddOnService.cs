/*
 * Answers add-on questions by looking entries up among the AddOn descriptors of
 * ConnectionTypeManager. Encryption and decryption of add-on settings are forwarded to
 * AddOnServices together with the add-on's ID.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using global::RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Session add-ons: their names, whether an entry's add-on is installed, the encryption of their settings.</summary>
    public class AddOnService : IAddOnService
    {
        public string ServiceName => nameof(AddOnService);

        public string AddOnName(string addOnID)
        {
            // Falls back to the ID itself when no installed add-on matches, and to an empty string
            // when the ID is null.
            return FindAddOn(addOnID)?.Name ?? addOnID ?? string.Empty;
        }

        public string Decrypt(string encryptedValue, string addOnID)
        {
            return AddOnServices.Decrypt(encryptedValue, addOnID);
        }

        public string Encrypt(string value, string addOnID)
        {
            return AddOnServices.Encrypt(value, addOnID);
        }

        /// <summary>True for an add-on entry whose add-on is not installed.</summary>
        public bool IsMissingAddOn(Connection connection)
        {
            return connection != null && connection.ConnectionType == ConnectionType.AddOn && FindAddOn(connection.ConnectionSubType) == null;
        }

        private static ConnectionTypeDescriptor FindAddOn(string addOnID)
        {
            if (string.IsNullOrEmpty(addOnID))
            {
                return null;
            }

            ConnectionTypeDescriptor descriptor = ConnectionTypeManager.Find(ConnectionType.AddOn, addOnID);
            // A descriptor counts only if its SubType equals the ID ignoring case. Anything else
            // Find returns is treated as not installed, which IsMissingAddOn relies on.
            return descriptor != null && string.Equals(descriptor.SubType, addOnID, StringComparison.OrdinalIgnoreCase) ? descriptor : null;
        }
    }
}
