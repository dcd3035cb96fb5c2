// Stands in for the vendor's licensing library (Daldevel.Licensing): serial formatting, and the decoding and
// checking of licence serials. Serials are signed by the vendor and this build carries no key, so no serial decodes
// or validates here, and no serial can be made: every licence check refuses.
using System;
using System.Linq;
using System.Text;

namespace Daldevel.Licensing
{
    // What the vendor's licence server answers when a serial is checked online.
    public enum ValidateLicenseOnlineResult
    {
        Valid = 0,
        InvalidSerial = 1,
        InvalidEmail = 2,
        BlackListed = 3,
        Unavailable = 4,
    }

    /// <summary>A serial made for a registration (see License.GenerateKey).</summary>
    public class LicenseKey
    {
        public LicenseKey(string serial)
        {
            this.Serial = serial;
        }

        public string Serial { get; }
    }

    public static class License
    {
        /// <summary>Making a serial needs the vendor's signing key, which this build does not have.</summary>
        public static LicenseKey GenerateKey(string name, string productName, string productVersion, DateTime date, int count)
        {
            throw new NotSupportedException("Licence serials are issued by the vendor only.");
        }

        /// <summary>True when the serial cannot be a licence of this program: every serial, since none can be verified.</summary>
        public static bool IsInvalid(string serial)
        {
            return !string.IsNullOrWhiteSpace(serial) && ProductLicense.Decode(serial) == null;
        }

        /// <summary>True when the serial is a valid trial licence of the product; no serial can be verified here.</summary>
        public static bool IsTrial(string serial, string productName, string productVersion)
        {
            ProductLicense license = ProductLicense.Decode(serial);
            return license != null && license.Type == ProductLicense.ProductTypes.Trial;
        }
    }

    /// <summary>What a decoded serial says: the product and kind of licence. Decode gives null for a serial it cannot verify.</summary>
    public class ProductLicense
    {
        private ProductLicense()
        {
        }

        public enum ProductNames
        {
            Unknown = 0,
            RemoteDesktopManager = 1,
            PasswordVaultManager = 2,
            Server = 3,
        }

        public enum ProductTypes
        {
            Free = 0,
            Trial = 1,
            Single = 2,
            Team = 3,
            Site = 4,
            Global = 5,
        }

        public DateTime? ExpirationDate { get; private set; }

        public ProductNames Product { get; private set; }

        public ProductTypes Type { get; private set; }

        /// <summary>The product and kind as text, e.g. "Remote Desktop Manager (Site)".</summary>
        public string GetDescription()
        {
            return SplitWords(this.Product.ToString()) + " (" + this.Type + ")";
        }

        /// <summary>The licence a serial stands for; null when it cannot be verified (always, without the vendor's key).</summary>
        public static ProductLicense Decode(string serial)
        {
            return null;
        }

        private static string SplitWords(string name)
        {
            var text = new StringBuilder();
            foreach (char c in name)
            {
                if (char.IsUpper(c) && text.Length > 0)
                {
                    text.Append(' ');
                }

                text.Append(c);
            }

            return text.ToString();
        }
    }

    /// <summary>The subscription licence of a serial: its expiry. Create gives null for a serial it cannot verify.</summary>
    public class LicoriceLicense
    {
        private const int ExpiringSoonDays = 30;

        private LicoriceLicense(DateTime expirationDate)
        {
            this.ExpirationDate = expirationDate;
        }

        public DateTime ExpirationDate { get; }

        public static LicoriceLicense Create(string serial)
        {
            DateTime? expiration = ProductLicense.Decode(serial)?.ExpirationDate;
            return expiration.HasValue ? new LicoriceLicense(expiration.Value) : null;
        }

        public bool IsExpired()
        {
            return this.ExpirationDate < DateTime.Now;
        }

        public bool IsExpiringSoon()
        {
            return !this.IsExpired() && this.ExpirationDate < DateTime.Now.AddDays(ExpiringSoonDays);
        }
    }

    public static class SerialFormatter
    {
        private const int GroupLength = 5;

        /// <summary>Puts a serial in its usual form: upper-case letters and digits in groups of five joined by dashes.</summary>
        public static string FormatSerial(string serial)
        {
            string characters = new string((serial ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
            var text = new StringBuilder();
            for (int i = 0; i < characters.Length; i++)
            {
                if (i > 0 && i % GroupLength == 0)
                {
                    text.Append('-');
                }

                text.Append(characters[i]);
            }

            return text.ToString();
        }
    }
}
