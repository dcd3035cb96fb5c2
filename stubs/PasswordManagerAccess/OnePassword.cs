// Stands in for PasswordManagerAccess.OnePassword (the 1Password web client of the PasswordManagerAccess library,
// not served by NuGet). Only the members the program calls. 1Password's servers cannot be reached from this build:
// logging in and opening a vault fail with ServiceUnavailableException.
using System;
using System.Security.Cryptography;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.OnePassword
{
    public class Account
    {
        public Account(string id, string name, string username, string password, string url, string note)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.Url = url;
            this.Note = note;
        }

        public string Id { get; }

        public string Name { get; }

        public string Note { get; }

        public string Password { get; }

        public string Url { get; }

        public string Username { get; }
    }

    public class Vault
    {
        public Vault(VaultInfo info, Account[] accounts)
        {
            this.Info = info;
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        public VaultInfo Info { get; }
    }

    public static class Client
    {
        public const string ServiceName = "1Password";

        /// <summary>A new device id, as 1Password's clients make them: 26 characters of [a-z0-9].</summary>
        public static string GenerateRandomUuid()
        {
            const string alphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[26];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }

            var chars = new char[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                chars[i] = alphabet[bytes[i] % alphabet.Length];
            }

            return new string(chars);
        }

        /// <summary>Signs in to the account at <paramref name="domain"/> (e.g. my.1password.com).</summary>
        public static Session LogIn(string username, string password, string accountKey, string uuid, string domain)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("The user name and the password are required.");
            }

            throw new ServiceUnavailableException(ServiceName);
        }

        public static VaultInfo[] ListAllVaults(Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            throw new ServiceUnavailableException(ServiceName);
        }

        public static Vault OpenVault(VaultInfo vaultInfo, Session session)
        {
            if (vaultInfo == null || session == null)
            {
                throw new ArgumentNullException(vaultInfo == null ? nameof(vaultInfo) : nameof(session));
            }

            throw new ServiceUnavailableException(ServiceName);
        }
    }
}
