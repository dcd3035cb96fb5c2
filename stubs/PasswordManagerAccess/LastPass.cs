// Stands in for PasswordManagerAccess.LastPass (the LastPass client of the PasswordManagerAccess library, not served
// by NuGet). Only the members the program calls. LastPass's servers cannot be reached from this build: Vault.Open
// fails with ServiceUnavailableException.
using System;
using PasswordManagerAccess.Common;
using PasswordManagerAccess.LastPass.Ui;

namespace PasswordManagerAccess.LastPass
{
    public enum Platform
    {
        Desktop,
        Mobile,
    }

    /// <summary>Who is logging in: the platform, the trusted-device id and a description shown in LastPass.</summary>
    public class ClientInfo
    {
        public ClientInfo(Platform platform, string id, string description)
        {
            this.Platform = platform;
            this.Id = id ?? string.Empty;
            this.Description = description ?? string.Empty;
        }

        public string Description { get; }

        public string Id { get; }

        public Platform Platform { get; }
    }

    public class Account
    {
        public Account(string id, string name, string username, string password, string url, string path, string notes)
        {
            this.Id = id;
            this.Name = name;
            this.Username = username;
            this.Password = password;
            this.Url = url;
            this.Path = path;
            this.Notes = notes;
        }

        public string Id { get; }

        public string Name { get; }

        public string Notes { get; }

        public string Password { get; }

        /// <summary>The folder (group) path of the account, "(none)" at the root.</summary>
        public string Path { get; }

        public string Url { get; }

        public string Username { get; }
    }

    public class Vault
    {
        private Vault(Account[] accounts)
        {
            this.Accounts = accounts ?? new Account[0];
        }

        public Account[] Accounts { get; }

        public static Vault Open(string username, string password, ClientInfo clientInfo, IUi ui)
        {
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentException("The user name is required.", nameof(username));
            }

            throw new ServiceUnavailableException("LastPass");
        }
    }
}

namespace PasswordManagerAccess.LastPass.Ui
{
    public class OtpResult
    {
        public static readonly OtpResult Cancel = new OtpResult("cancel", false);

        public OtpResult(string passcode, bool rememberMe)
        {
            this.Passcode = passcode;
            this.RememberMe = rememberMe;
        }

        public string Passcode { get; }

        public bool RememberMe { get; }
    }

    public class OobResult
    {
        public static readonly OobResult Cancel = new OobResult(false, string.Empty, false);

        private OobResult(bool waitForOutOfBand, string passcode, bool rememberMe)
        {
            this.WaitForOutOfBand = waitForOutOfBand;
            this.Passcode = passcode;
            this.RememberMe = rememberMe;
        }

        public string Passcode { get; }

        public bool RememberMe { get; }

        public bool WaitForOutOfBand { get; }

        public static OobResult ContinueWithPasscode(string passcode, bool rememberMe) => new OobResult(false, passcode, rememberMe);

        public static OobResult WaitForApproval(bool rememberMe) => new OobResult(true, string.Empty, rememberMe);
    }

    /// <summary>What the LastPass client asks the user during a two-factor login.</summary>
    public interface IUi : IDuoUi
    {
        OobResult ApproveDuo();

        OobResult ApproveLastPassAuth();

        OtpResult ProvideGoogleAuthPasscode();

        OtpResult ProvideMicrosoftAuthPasscode();

        OtpResult ProvideYubikeyPasscode();
    }
}
