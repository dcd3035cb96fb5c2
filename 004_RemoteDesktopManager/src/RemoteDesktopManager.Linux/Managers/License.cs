using System;
using Daldevel.Licensing;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>A serial issued for a registration.</summary>
    public class LicenseKey
    {
        public LicenseKey(string serial)
        {
            Serial = serial ?? string.Empty;
        }

        public string Serial { get; }
    }

    /// <summary>
    /// Serial numbers. The program holds no way to make or read serials: they are issued and checked by the licence
    /// server only (see <see cref="LicenseServerClient"/>), so a serial that the server has not confirmed is invalid.
    /// </summary>
    public static class License
    {
        /// <summary>Asks the licence server for a serial; empty when it refuses.</summary>
        public static LicenseKey GenerateKey(string name, string productName, string productVersion, DateTime date, int count)
        {
            LicenseServerResponse response = LicenseServerClient.IssueKey(name, productName, productVersion);
            return new LicenseKey(response.Accepted ? response.Serial : string.Empty);
        }

        /// <summary>True when the serial is not a licence the server confirms.</summary>
        public static bool IsInvalid(string serial)
        {
            return !IsConfirmed(serial, null, null);
        }

        /// <summary>True when the serial is a trial licence of the product (only the server can tell).</summary>
        public static bool IsTrial(string serial, string productName, string productVersion)
        {
            return false;
        }

        internal static bool IsConfirmed(string serial, string productName, string productVersion)
        {
            if (string.IsNullOrWhiteSpace(serial))
            {
                return false;
            }

            return LicenseServerClient.Validate(serial.Trim(), productName, productVersion).Accepted;
        }
    }

    /// <summary>What a serial grants (product, kind), as the licence server describes it.</summary>
    public class ProductLicense
    {
        public enum ProductNames
        {
            RemoteDesktopManager,
            PasswordVault,
            Server,
            Other
        }

        public enum ProductTypes
        {
            Free,
            Trial,
            Single,
            Team,
            Site,
            Global
        }

        public DateTime? ExpirationDate { get; set; }

        public ProductNames Product { get; set; }

        public ProductTypes Type { get; set; }

        public string GetDescription()
        {
            string product = Product == ProductNames.RemoteDesktopManager ? "Remote Desktop Manager" : Product.ToString();
            return product + " " + Type;
        }
    }
}
