// Stands in for the Keeper Commander SDK (KeeperSecurity.Sdk, not served by NuGet). Only the members the program
// calls. The configuration side (storage interfaces, base64url helpers, user/server name normalising) does its real
// work; Keeper's servers cannot be reached from this build, so AuthContext.Login fails with KeeperApiException
// ("service not available") once it has the user's credentials, and no vault is ever filled with made-up records.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using KeeperSecurity.Sdk.UI;

namespace KeeperSecurity.Sdk
{
    public interface IUserCredentials
    {
        string Username { get; }

        string Password { get; }
    }

    public interface IUserConfiguration
    {
        string Username { get; }

        string TwoFactorToken { get; }
    }

    public interface IServerConfiguration
    {
        string Server { get; }

        byte[] DeviceId { get; }

        int ServerKeyId { get; }
    }

    public interface IConfiguration
    {
        string LastLogin { get; }

        string LastServer { get; }

        IEnumerable<IServerConfiguration> Servers { get; }

        IEnumerable<IUserConfiguration> Users { get; }
    }

    /// <summary>Where the SDK keeps its configuration (last login, device ids, two-factor tokens).</summary>
    public interface IConfigurationStorage
    {
        IConfiguration Get();

        void Put(IConfiguration configuration);
    }

    public static class CryptoUtils
    {
        public static byte[] Base64UrlDecode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new byte[0];
            }

            var base64 = text.Trim().Replace('-', '+').Replace('_', '/');
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }

            return Convert.FromBase64String(base64);
        }

        public static string Base64UrlEncode(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return string.Empty;
            }

            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }

    public static class ConfigurationExtensions
    {
        public const string DefaultServer = "keepersecurity.com";

        /// <summary>User names are compared without case and surrounding blanks.</summary>
        public static string AdjustUserName(this string username)
        {
            return (username ?? string.Empty).Trim().ToLowerInvariant();
        }

        /// <summary>The host of a server URL ("https://keepersecurity.eu/api/v2/" gives "keepersecurity.eu").</summary>
        public static string AdjustServerUrl(this string server)
        {
            if (string.IsNullOrWhiteSpace(server))
            {
                return DefaultServer;
            }

            var value = server.Trim();
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                return uri.Host.ToLowerInvariant();
            }

            return value.TrimEnd('/').ToLowerInvariant();
        }
    }

    public class KeeperApiException : Exception
    {
        public KeeperApiException(string code, string message) : base(message)
        {
            this.Code = code;
        }

        public string Code { get; }
    }

    /// <summary>The Keeper server the SDK talks to, with the configuration it reads and saves.</summary>
    public class KeeperEndpoint
    {
        public KeeperEndpoint(IConfigurationStorage storage)
        {
            this.Storage = storage ?? throw new ArgumentNullException(nameof(storage));
            var configuration = storage.Get();
            this.Server = (configuration?.LastServer).AdjustServerUrl();
        }

        public string Server { get; set; }

        public IConfigurationStorage Storage { get; }
    }

    public class AuthContext
    {
        public AuthContext(KeeperEndpoint endpoint, IAuthUI ui)
        {
            this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
            this.Ui = ui ?? throw new ArgumentNullException(nameof(ui));
        }

        public KeeperEndpoint Endpoint { get; }

        /// <summary>The session token of a successful login; null until then.</summary>
        public string SessionToken { get; private set; }

        public IAuthUI Ui { get; }

        public string Username { get; private set; }

        /// <summary>Logs in as <paramref name="username"/>, or as the last user of the configuration when null.</summary>
        public async Task Login(string username)
        {
            var configuration = this.Endpoint.Storage.Get();
            var known = new UserCredencials { Username = username ?? configuration?.LastLogin ?? string.Empty };
            var credentials = await this.Ui.GetUserCredentials(known).ConfigureAwait(false);
            if (credentials == null || string.IsNullOrEmpty(credentials.Username))
            {
                throw new KeeperApiException("user_cancelled", "Keeper: no user name was given.");
            }

            this.Username = credentials.Username;
            throw new KeeperApiException("service_unavailable", "Keeper service (" + this.Endpoint.Server + ") not available: this build has no connection to it.");
        }
    }

    public class PasswordRecord
    {
        public string Uid { get; set; }

        public string Title { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public string Link { get; set; }

        public string Notes { get; set; }
    }

    public enum FolderType
    {
        UserFolder,
        SharedFolder,
        SharedFolderFolder,
    }

    public class FolderNode
    {
        public string FolderUid { get; set; }

        public string ParentUid { get; set; }

        public string Name { get; set; }

        public FolderType FolderType { get; set; }

        /// <summary>The uids of the records filed in this folder.</summary>
        public ISet<string> Records { get; } = new HashSet<string>();
    }

    /// <summary>The records and folders of the logged-in user, filled by <see cref="SyncDown"/>.</summary>
    public class Vault
    {
        private readonly Dictionary<string, PasswordRecord> records = new Dictionary<string, PasswordRecord>();

        public readonly Dictionary<string, FolderNode> keeperFolders = new Dictionary<string, FolderNode>();

        public Vault(AuthContext auth)
        {
            this.Auth = auth ?? throw new ArgumentNullException(nameof(auth));
        }

        public AuthContext Auth { get; }

        public IEnumerable<PasswordRecord> Records => this.records.Values;

        public Task SyncDown()
        {
            if (string.IsNullOrEmpty(this.Auth.SessionToken))
            {
                throw new KeeperApiException("not_logged_in", "Keeper: log in before reading the vault.");
            }

            throw new KeeperApiException("service_unavailable", "Keeper service not available: this build has no connection to it.");
        }
    }
}

namespace KeeperSecurity.Sdk.UI
{
    public enum DialogType
    {
        Information,
        Confirmation,
        AccountRecoveryResult,
        AccountTransfer,
    }

    /// <summary>The password rules of a Keeper enterprise, each a regular expression and its description.</summary>
    public class PasswordRuleMatcher
    {
        private readonly (Regex Pattern, string Description, bool Match)[] rules;

        public PasswordRuleMatcher(IEnumerable<(string Pattern, string Description, bool Match)> rules)
        {
            this.rules = (rules ?? Enumerable.Empty<(string, string, bool)>())
                .Select(r => (new Regex(r.Pattern), r.Description, r.Match)).ToArray();
        }

        public string[] RuleIntro => this.rules.Select(r => r.Description).ToArray();

        /// <summary>The descriptions of the rules that <paramref name="password"/> breaks.</summary>
        public string[] MatchFailedRules(string password)
        {
            var value = password ?? string.Empty;
            return this.rules.Where(r => r.Pattern.IsMatch(value) != r.Match).Select(r => r.Description).ToArray();
        }
    }

    public class UserCredencials : IUserCredentials
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }

    /// <summary>What the SDK asks the user during a login.</summary>
    public interface IAuthUI
    {
        Task<bool> DisplayDialog(DialogType dialog, string information);

        Task<string> GetNewPassword(PasswordRuleMatcher matcher);

        Task<string> GetTwoFactorCode();

        Task<IUserCredentials> GetUserCredentials(IUserCredentials credentials);
    }
}
