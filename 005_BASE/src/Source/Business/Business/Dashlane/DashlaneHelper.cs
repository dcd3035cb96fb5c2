using System;
using System.Linq;
using System.Security.Cryptography;
using Daldevel.RemoteDesktopManager.Kernel;
using PasswordManagerAccess.Dashlane;

namespace Daldevel.RemoteDesktopManager.Business
{
    public static class DashlaneHelper
    {
        /// <summary>Lets the user pick an account of the opened vault; null when cancelled.</summary>
        public static Account BrowseVault(Vault vault)
        {
            if (vault == null)
            {
                return null;
            }

            return UIService.SelectDashlaneEntry(vault);
        }

        public static Account GetAccount(Vault vault, string accountID)
        {
            if (vault == null || string.IsNullOrEmpty(accountID))
            {
                return null;
            }

            return vault.Accounts.FirstOrDefault(a => string.Equals(a.Id, accountID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A new device id (Dashlane's "UKI") for <paramref name="username"/>: Dashlane asks to confirm a device id it
        /// has not seen with a token sent by e-mail at the first login (see DashlaneUI).
        /// </summary>
        public static string GetDeviceID(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                return string.Empty;
            }

            var random = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }

            var stamp = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            return BitConverter.ToString(random).Replace("-", string.Empty).ToLowerInvariant() + "-webaccess-" + stamp;
        }
    }
}
