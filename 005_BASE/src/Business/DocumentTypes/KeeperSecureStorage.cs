/*
 * Stores the Keeper SDK configuration as one encrypted string in the option extension. That
 * configuration holds the last server and login, per-user two-factor tokens, and per-server device
 * ids and key ids. Get decrypts and deserializes the string and falls back to an empty
 * configuration when nothing is stored or anything fails. Put reads the current configuration
 * through Get, merges the incoming values into it and writes the result back encrypted. Stored
 * users and servers that the incoming configuration does not mention are kept. The nested classes
 * are the serialized shape: arrays for serialization, lists for the merge.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using Cryptography = Daldevel.Cryptography;
    using Daldevel.RemoteDesktopManager.Managers;

    using KeeperSecurity.Sdk;

    public class KeeperSecureStorage : IConfigurationStorage
    {
        /// <summary>
        /// Password used both when Put encrypts and when DecryptConfiguration decrypts. Changing it
        /// affects every configuration already saved with it.
        /// </summary>
        private static readonly string key = "KEEPER_CONFIGURATION_KEY_PLACEHOLDER";

        public IConfiguration Get()
        {
            try
            {
                // When nothing has been saved yet, an empty configuration is returned without
                // attempting decryption.
                var encryptedKeeperConfiguration = Kernel.OptionService.OptionExtension.KeeperEncryptedConfiguration;
                if (string.IsNullOrEmpty(encryptedKeeperConfiguration))
                {
                    return new KeeperJsonConfiguration();
                }

                // The decrypted text is deserialized. A null result, or any exception (logged at
                // debug level), also yields an empty configuration, so Get never returns null.
                var keeper = SerializationManager
                    .LoadObjectFromString<KeeperJsonConfiguration>(
                        DecryptConfiguration(encryptedKeeperConfiguration), false);
                return keeper ?? new KeeperJsonConfiguration();
            }
            catch (Exception e)
            {
                LogManager.LogDebug(e, false);
                return new KeeperJsonConfiguration();
            }
        }

        /// <summary>
        /// Tries the managed password decryption first. On a DaldevelCryptoException it tries the
        /// encryption service's basic decryption with the same key. If that gives null, it logs the
        /// first error and returns the input unchanged for the caller to parse. Other exception
        /// types reach the catch in Get.
        /// </summary>
        private static string DecryptConfiguration(string encryptedKeeperConfiguration)
        {
            try
            {
                return Cryptography.Managed.DecryptWithPasswordAsUtf8String(
                    encryptedKeeperConfiguration, key);
            }
            catch (Cryptography.DaldevelCryptoException ex)
            {
                var decrypt = Kernel.EncryptionService.DecryptBasic(encryptedKeeperConfiguration, key);
                if (decrypt != null)
                {
                    return decrypt;
                }

                LogManager.LogDebug(ex, false);
            }

            return encryptedKeeperConfiguration;
        }

        public void Put(IConfiguration configuration)
        {
            // Starting from what is stored now lets values absent from the incoming configuration
            // survive the write.
            var keeper = Get() as KeeperJsonConfiguration;
            if (keeper == null)
            {
                keeper = new KeeperJsonConfiguration();
            }

            // A null or empty LastServer or LastLogin in the input does not clear the stored one.
            if (!string.IsNullOrEmpty(configuration.LastServer))
            {
                keeper.LastServer = configuration.LastServer;
            }
            if (!string.IsNullOrEmpty(configuration.LastLogin))
            {
                keeper.LastLogin = configuration.LastLogin;
            }

            // Users are merged by AdjustUserName keys. A known user only gets its TwoFactorToken
            // replaced. An unknown one is appended under the name as given. No other field,
            // Password included, is copied from the incoming users.
            var users = configuration.Users.ToArray();
            if (users.Any())
            {
                if (keeper.UsersList == null)
                {
                    keeper.UsersList = new List<KeeperJsonUserConfiguration>();
                }

                var existingUsers = new Dictionary<string, KeeperJsonUserConfiguration>();
                foreach (var user in keeper.UsersList)
                {
                    // Dictionary.Add throws ArgumentException if two stored users map to the same
                    // adjusted key, and Put does not catch it.
                    existingUsers.Add(user.Username.AdjustUserName(), user);
                }

                foreach (var user in users)
                {
                    if (!existingUsers.TryGetValue(user.Username.AdjustUserName(),
                        out var userConfiguration))
                    {
                        userConfiguration = new KeeperJsonUserConfiguration
                        {
                            Username = user.Username
                        };
                        keeper.UsersList.Add(userConfiguration);
                    }

                    userConfiguration.TwoFactorToken = user.TwoFactorToken;
                }
            }

            // Servers are merged by AdjustServerUrl keys. New entries are stored with the adjusted
            // URL, not the raw one. Both DeviceId and ServerKeyId are overwritten for each
            // incoming server.
            var servers = configuration.Servers.ToArray();
            if (servers.Any())
            {
                if (keeper.ServersList == null)
                {
                    keeper.ServersList = new List<KeeperJsonServerConfiguration>();
                }

                var existingServers = new Dictionary<string, KeeperJsonServerConfiguration>();
                // ServersArray copies ServersList into a new array, so adding to ServersList
                // inside the loop below cannot disturb this enumeration.
                foreach (var server in keeper.ServersArray)
                {
                    existingServers.Add(server.Server.AdjustServerUrl(), server);
                }

                foreach (var server in servers)
                {
                    if (!existingServers.TryGetValue(server.Server.AdjustServerUrl(),
                        out var serverConfiguration))
                    {
                        serverConfiguration = new KeeperJsonServerConfiguration
                        {
                            Server = (server.Server.AdjustServerUrl())
                        };
                        keeper.ServersList.Add(serverConfiguration);
                    }

                    // ToArray copies the incoming bytes, and the DeviceId setter stores them as
                    // Base64Url text.
                    serverConfiguration.DeviceId = server.DeviceId.ToArray();
                    serverConfiguration.ServerKeyId = server.ServerKeyId;
                }
            }

            var json = SerializationManager.SaveObjectToString(keeper);
            string final = json;

            try
            {
                final = Cryptography.Managed.EncryptWithPasswordAsBase64String(
                    json,
                    key);
            }
            catch (Cryptography.DaldevelCryptoException ex)
            {
                LogManager.LogDebug(ex, false);
            }

            // The result replaces the whole stored value in the option extension.
            Kernel.OptionService.OptionExtension.KeeperEncryptedConfiguration = final;
        }

        // Exposed for serialization
        public class KeeperJsonConfiguration : IConfiguration
        {
            public string LastLogin { get; set; }

            public string LastServer { get; set; }

            /// <summary>
            /// Marked XmlIgnore, as UsersList is, so an XmlSerializer skips both lists and reads
            /// and writes the data through ServersArray and UsersArray.
            /// </summary>
            [XmlIgnore] internal List<KeeperJsonServerConfiguration> ServersList;

            [XmlIgnore]
            public List<KeeperJsonUserConfiguration> UsersList { get; set; }

            /// <summary>
            /// Servers and Users hand out the lists themselves as interface sequences, and are null
            /// while the lists are null.
            /// </summary>
            public IEnumerable<IServerConfiguration> Servers => this.ServersList;

            /// <summary>
            /// The getter builds a fresh array on each read, empty when the list is null, so
            /// changing the array leaves the list as it was.
            /// </summary>
            public KeeperJsonServerConfiguration[] ServersArray
            {
                get
                {
                    var servers = new List<KeeperJsonServerConfiguration>();
                    foreach (var serverConfig in this.Servers ?? Enumerable.Empty<IServerConfiguration>())
                    {
                        servers.Add(serverConfig as KeeperJsonServerConfiguration);
                    }

                    return servers.ToArray();
                }
                // The setter appends instead of replacing. Example: setting two servers on an
                // object already holding one leaves three in the list.
                set
                {
                    if (this.ServersList == null)
                    {
                        this.ServersList = new List<KeeperJsonServerConfiguration>();
                    }

                    foreach (var config in value)
                    {
                        this.ServersList.Add(config);
                    }
                }
            }

            public IEnumerable<IUserConfiguration> Users => this.UsersList;

            /// <summary>
            /// Same copy-on-read, append-on-write behaviour as ServersArray, applied to users.
            /// </summary>
            public KeeperJsonUserConfiguration[] UsersArray
            {
                get
                {
                    var users = new List<KeeperJsonUserConfiguration>();
                    foreach (var user in this.Users ?? Enumerable.Empty<IUserConfiguration>())
                    {
                        users.Add(user as KeeperJsonUserConfiguration);
                    }

                    return users.ToArray();
                }
                set
                {
                    if (this.UsersList == null)
                    {
                        this.UsersList = new List<KeeperJsonUserConfiguration>();
                    }

                    foreach (var config in value)
                    {
                        this.UsersList.Add(config);
                    }
                }
            }
        }

        // Exposed for serialization
        public class KeeperJsonServerConfiguration : IServerConfiguration
        {
            /// <summary>
            /// Holds the device id as Base64Url text. DeviceId converts on every get and set, so
            /// the bytes are decoded anew on each read.
            /// </summary>
            private string deviceId;

            public byte[] DeviceId
            {
                get { return CryptoUtils.Base64UrlDecode(this.deviceId); }
                set { this.deviceId = CryptoUtils.Base64UrlEncode(value); }
            }

            public string Server { get; set; }

            public int ServerKeyId { get; set; }
        }

        // Exposed for serialization
        public class KeeperJsonUserConfiguration : IUserConfiguration, IUserCredentials
        {
            /// <summary>
            /// Part of IUserCredentials. Put never fills it from the incoming users.
            /// </summary>
            public string Password { get; set; }

            public string TwoFactorToken { get; set; }

            public string Username { get; set; }
        }
    }
}
