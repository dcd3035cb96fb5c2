/*
 * Keeps one Bitwarden vault in memory and answers account lookups from it. Initialize drops any
 * previous vault and opens a new one with the credentials and an optional server URL. On failure
 * it logs, shows an error to the user and returns false instead of throwing. Each instance creates
 * its device identifier once and reuses it on every later open. Lookups before a successful open
 * see no accounts.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.Bitwarden;

namespace Daldevel.RemoteDesktopManager.Services.Vaults
{
    // The IBitwardenService to register at start-up: the Bitwarden vault opened last (bitwarden.com or self-hosted).
    public class BitwardenService : IBitwardenService
    {
        private string deviceId;

        public bool IsInitialized => this.Vault != null;

        public string ServiceName => "BitwardenService";

        public Vault Vault { get; set; }

        public string GenerateRandomDeviceId() => Guid.NewGuid().ToString();

        /// <summary>
        /// Names match ignoring case; the first match wins, and null is returned when none matches.
        /// </summary>
        public Account GetAccount(string name) => this.GetAccounts().FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));

        public Account[] GetAccounts() => this.Vault?.Accounts ?? new Account[0];

        public bool Initialize(string username, string password, string customUrl = "")
        {
            this.Vault = null;
            // The identifier survives failed opens, so retries present the same device.
            this.deviceId = this.deviceId ?? this.GenerateRandomDeviceId();
            try
            {
                // An empty URL is passed as null, so a custom address is only given when one is
                // set.
                this.Vault = Vault.Open(username, password, this.deviceId, string.IsNullOrEmpty(customUrl) ? null : customUrl);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("Bitwarden: " + ex.Message);
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, "Bitwarden") + Environment.NewLine + ex.Message, false);
                return false;
            }
        }
    }
}
