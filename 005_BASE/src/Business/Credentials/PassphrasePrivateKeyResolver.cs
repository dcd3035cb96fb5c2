using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business.Credentials
{
    /// <summary>
    /// The passphrases of private keys that the user typed during this run, so that each key is asked for once.
    /// A key is known by its file name or its data (only a SHA-256 digest of it is kept).
    /// </summary>
    public static class PassphrasePrivateKeyResolver
    {
        private static readonly Dictionary<string, string> passphrases = new Dictionary<string, string>();

        /// <summary>The passphrase of the key, asked of the user when not known yet; empty when the user gives none.</summary>
        public static string GetPassPhrase(string privateKey)
        {
            var id = KeyId(privateKey);
            lock (passphrases)
            {
                if (passphrases.TryGetValue(id, out var known))
                {
                    return known;
                }
            }

            var passphrase = UIService.ShowLoginPassword(UIResources.lblPrivateKeyPassphrase);
            if (string.IsNullOrEmpty(passphrase))
            {
                return string.Empty;
            }

            lock (passphrases)
            {
                passphrases[id] = passphrase;
            }

            return passphrase;
        }

        /// <summary>Forgets the passphrase kept for the key (e.g. after it proved wrong).</summary>
        public static void RemoveDatabase(string privateKey)
        {
            lock (passphrases)
            {
                passphrases.Remove(KeyId(privateKey));
            }
        }

        private static string KeyId(string privateKey)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(privateKey ?? string.Empty)));
            }
        }
    }
}
