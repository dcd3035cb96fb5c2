/*
 * Holds the 1Password web session signed in to last, with its vault list, in static properties.
 * Initialize signs in and fills both, and GetAccount reads through them, so GetAccount finds
 * nothing until an Initialize call has succeeded. Each sign-in replaces the previous state, and a
 * failed one leaves both cleared.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using PasswordManagerAccess.OnePassword;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The 1Password web account signed in to last: its session and the vaults it can open.</summary>
    public static class OnePasswordManager
    {
        public static Session Session { get; private set; }

        public static VaultInfo[] Vaults { get; private set; } = new VaultInfo[0];

        /// <summary>
        /// An endpoint value that is not one of the two regional cases falls back to the default
        /// domain.
        /// </summary>
        public static string DomainOf(OnePasswordWebEndpoint endpoint)
        {
            switch (endpoint)
            {
                case OnePasswordWebEndpoint.OnePasswordCa:
                    return "my.1password.ca";
                case OnePasswordWebEndpoint.OnePasswordEu:
                    return "my.1password.eu";
                default:
                    return "my.1password.com";
            }
        }

        /// <summary>The account of a vault, by id; null when the vault or the account is not found.</summary>
        public static PasswordManagerAccess.OnePassword.Account GetAccount(string vaultID, string accountID)
        {
            if (Session == null)
            {
                return null;
            }

            // Only vaults listed at sign-in are searched. The vault is opened again over the
            // session on every call.
            var info = Vaults.FirstOrDefault(v => v.Id == vaultID);
            if (info == null)
            {
                return null;
            }

            return PasswordManagerAccess.OnePassword.Client.OpenVault(info, Session).Accounts.FirstOrDefault(a => a.Id == accountID);
        }

        public static Session Initialize(string username, string password, string accountKey, string uuid, OnePasswordWebEndpoint webEndpoint)
        {
            return Initialize(username, password, accountKey, uuid, DomainOf(webEndpoint));
        }

        /// <summary>Signs in to the account at <paramref name="url"/> (a domain or a self-hosted server's URL); null on failure.</summary>
        public static Session Initialize(string username, string password, string accountKey, string uuid, string url)
        {
            // Cleared first, so a failed sign-in leaves no earlier session or vaults behind.
            Session = null;
            Vaults = new VaultInfo[0];
            var domain = url ?? string.Empty;
            if (Uri.TryCreate(domain, UriKind.Absolute, out var uri))
            {
                domain = uri.Host;
            }

            try
            {
                // An empty uuid is replaced by a fresh random one for this sign-in only.
                var session = PasswordManagerAccess.OnePassword.Client.LogIn(username, password, accountKey, string.IsNullOrEmpty(uuid) ? PasswordManagerAccess.OnePassword.Client.GenerateRandomUuid() : uuid, domain);
                Vaults = PasswordManagerAccess.OnePassword.Client.ListAllVaults(session) ?? new VaultInfo[0];
                // Session is set only after the vault list has been read, so a failure while
                // listing also leaves Session null.
                Session = session;
                return session;
            }
            catch (Exception ex)
            {
                // Any exception from sign-in or vault listing is logged and reported as null.
                LogManager.LogError("1Password: " + ex.Message);
                return null;
            }
        }
    }
}
