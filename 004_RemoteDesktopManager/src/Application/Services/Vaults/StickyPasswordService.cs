/*
 * Keeps one Sticky Password vault in memory and answers account lookups from it. Initialize clears
 * the previous vault first, so a failed open leaves IsInitialized false. Failures are logged,
 * shown to the user and reported as false rather than thrown.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using PasswordManagerAccess.StickyPassword;

namespace Daldevel.RemoteDesktopManager.Services.Vaults
{
    // The IStickyPasswordService to register at start-up: the Sticky Password vault opened last.
    public class StickyPasswordService : IStickyPasswordService
    {
        public bool IsInitialized => this.Vault != null;

        public string ServiceName => "StickyPasswordService";

        public Vault Vault { get; private set; }

        /// <summary>
        /// Matches on the numeric id and returns null when no account has it.
        /// </summary>
        public Account GetAccount(long id) => this.GetAccounts().FirstOrDefault(a => a.Id == id);

        public Account[] GetAccounts() => this.Vault?.Accounts ?? new Account[0];

        public bool Initialize(string username, string password)
        {
            this.Vault = null;
            try
            {
                // The machine name fills both arguments after the credentials, so every open from
                // the same machine passes the same values.
                this.Vault = Vault.Open(username, password, Environment.MachineName, Environment.MachineName);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.LogError("Sticky Password: " + ex.Message);
                Kernel.UIService.ShowErrorMessage(string.Format(MsgResources.UnableToRetrieveXCredentials, "Sticky Password") + Environment.NewLine + ex.Message, false);
                return false;
            }
        }
    }
}
