// Stands in for PasswordManagerAccess.Dashlane (the Dashlane client of the PasswordManagerAccess library, not served
// by NuGet). Only the members the program calls. Dashlane's servers cannot be reached from this build: Vault.Open
// fails with ServiceUnavailableException.
using System;
using PasswordManagerAccess.Common;

namespace PasswordManagerAccess.Dashlane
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

    public class Passcode
    {
        public static readonly Passcode Cancel = new Passcode("cancel", false);

        public static readonly Passcode Resend = new Passcode("resend", false);

        public Passcode(string code, bool rememberMe)
        {
            this.Code = code;
            this.RememberMe = rememberMe;
        }

        public string Code { get; }

        public bool RememberMe { get; }
    }

    /// <summary>What the Dashlane client asks the user during a login from a new device.</summary>
    public abstract class Ui
    {
        /// <summary>The token Dashlane e-mailed; <paramref name="attempt"/> counts the wrong ones before.</summary>
        public abstract Passcode ProvideEmailPasscode(int attempt);

        public abstract Passcode ProvideGoogleAuthPasscode(int attempt);
    }

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password, string deviceId, Ui ui)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The user name is required.", nameof(username));
            }

            throw new ServiceUnavailableException("Dashlane");
        }
    }
}
