// Stands in for the StickyPassword, Bitwarden, Zoho Vault and True Key clients of the PasswordManagerAccess library
// (not served by NuGet). Only the members the program calls. None of these services can be reached from this build:
// each Vault.Open fails with ServiceUnavailableException.
using System;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.StickyPassword
{
    /// <summary>A user name and password stored under a Sticky Password account (a site may hold several).</summary>
    public class Credentials
    {
        public Credentials(string username, string password, string description)
        {
            this.Username = username;
            this.Password = password;
            this.Description = description;
        }

        public string Description { get; }

        public string Password { get; }

        public string Username { get; }
    }

    public class Account
    {
        public Account(long id, string name, string url, string notes, Credentials[] credentials)
        {
            this.Id = id;
            this.Name = name;
            this.Url = url;
            this.Notes = notes;
            this.Credentials = credentials ?? new Credentials[0];
        }

        public Credentials[] Credentials { get; }

        public long Id { get; }

        public string Name { get; }

        public string Notes { get; }

        public string Url { get; }
    }

    public class Vault
    {
        public Vault(Account[] accounts)
        {
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        /// <summary>
        /// Only the user name is checked here; the password, deviceId and deviceName are ignored,
        /// whereas the real Sticky Password client uses them to log in and read the vault.
        /// </summary>
        public static Vault Open(string username, string password, string deviceId, string deviceName)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The user name is required.", nameof(username));
            }

            throw new ServiceUnavailableException("Sticky Password");
        }
    }
}

namespace PasswordManagerAccess.Bitwarden
{
    public class Account
    {
        public Account(string id, string name, string username, string password, string url, string note, string path)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.Url = url;
            this.Note = note;
            this.Path = path;
        }

        public string Id { get; }

        public string Name { get; }

        public string Note { get; }

        public string Password { get; }

        public string Path { get; }

        public string Url { get; }

        public string Username { get; }
    }

    public class Vault
    {
        public Vault(Account[] accounts)
        {
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        /// <summary>Opens the vault at bitwarden.com, or at <paramref name="baseUrl"/> for a self-hosted server.</summary>
        public static Vault Open(string username, string password, string deviceId, string baseUrl = null)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The user name is required.", nameof(username));
            }

            // The stub only puts baseUrl into the exception message, whereas the real Bitwarden
            // client sends its requests to that server.
            throw new ServiceUnavailableException(string.IsNullOrEmpty(baseUrl) ? "Bitwarden" : "Bitwarden (" + baseUrl + ")");
        }
    }
}

namespace PasswordManagerAccess.ZohoVault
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
        public Vault(Account[] accounts)
        {
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        /// <summary>
        /// The password and passphrase are ignored here, whereas the real Zoho Vault client uses
        /// them to log in and decrypt the vault.
        /// </summary>
        public static Vault Open(string username, string password, string passphrase)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The user name is required.", nameof(username));
            }

            throw new ServiceUnavailableException("Zoho Vault");
        }
    }
}

namespace PasswordManagerAccess.TrueKey
{
    public class Account
    {
        public Account(int id, string name, string username, string password, string url, string note)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.Url = url;
            this.Note = note;
        }

        public int Id { get; }

        public string Name { get; }

        public string Note { get; }

        public string Password { get; }

        public string Url { get; }

        public string Username { get; }
    }

    public class Vault
    {
        public Vault(Account[] accounts)
        {
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The user name is required.", nameof(username));
            }

            throw new ServiceUnavailableException("True Key");
        }
    }
}
