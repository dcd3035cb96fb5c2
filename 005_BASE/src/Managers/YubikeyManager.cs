using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Yubikey one-time passwords (Yubico OTP): 32 to 48 modhex characters whose first 12 are the key's public
    /// identity. The key is recognised by its identity; the Yubico validation servers are not part of this edition.
    /// </summary>
    public static class YubikeyManager
    {
        private const string ModHex = "cbdefghijklnrtuv";
        private const int IdentityLength = 12;

        /// <summary>True when the text is a Yubikey OTP (or the 12-character identity of a key).</summary>
        public static bool ValidateKey(string otp)
        {
            string value = (otp ?? string.Empty).Trim().ToLowerInvariant();
            return (value.Length == IdentityLength || (value.Length >= 32 && value.Length <= 48)) && value.All(c => ModHex.IndexOf(c) >= 0);
        }

        /// <summary>The public identity of the key that produced the OTP.</summary>
        public static string GetIdentity(string otp)
        {
            string value = (otp ?? string.Empty).Trim().ToLowerInvariant();
            return ValidateKey(value) ? value.Substring(0, IdentityLength) : string.Empty;
        }

        /// <summary>True when the OTP was produced by the key of the given identity.</summary>
        public static bool IsValid(string identity, string otp)
        {
            string expected = GetIdentity(identity);
            return expected.Length > 0 && ValidateKey(otp) && (otp ?? string.Empty).Trim().Length > IdentityLength
                   && string.Equals(expected, GetIdentity(otp), StringComparison.Ordinal);
        }
    }
}
