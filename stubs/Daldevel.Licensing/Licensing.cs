// Stands in for parts of the vendor's licensing library (Daldevel.Licensing) that the registration windows and the
// dashboard use: serial formatting, the answers of the online serial check, and the subscription state of a serial.
// A serial's subscription is only known once the licence server confirms the serial (RegistrationManager), which its
// stand-in never does, so no subscription is ever read here.
using System;
using System.Linq;
using System.Text;
using Daldevel.RemoteDesktopManager.Managers;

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

    /// <summary>The subscription of a serial: when it ends. Create gives null for a serial whose end is not known.</summary>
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
            DateTime? expiration = string.IsNullOrWhiteSpace(serial) ? null : RegistrationManager.GetExpirationDateFromSerial(serial, true);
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
