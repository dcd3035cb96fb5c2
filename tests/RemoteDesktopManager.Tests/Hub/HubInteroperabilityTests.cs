/*
 * Exercises the Hub interoperability library against FakeHubServer, which maps a "METHOD path" key
 * to a handler that returns a JSON reply and records request bodies. StartHub sets up routes for
 * server information, a token whose company key is encrypted with a given master key, a one-vault
 * list, and an entry-add route that echoes the posted body back. The first three tests connect
 * through HubManager.Connect with a good key, a wrong key, and an address with no hub. The rest
 * convert entries to and from assets, build entry security, and format query strings without any
 * server.
 */
using System;
using System.Linq;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Cryptography;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.Hub.Interoperability.Entities.Entries.Property;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Entities.Security;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;
using Daldevel.Hub.Interoperability.Entities.Security.RoleModels;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Interoperability.Handler;
using Daldevel.Hub.Interoperability.Manager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RemoteDesktopManager.Tests.Hub
{
    public class HubInteroperabilityTests
    {
        /// <summary>
        /// Shared by the vault list and the entry-add route, so entries made with it reach the
        /// echoing route.
        /// </summary>
        private static readonly Guid VaultID = Guid.NewGuid();

        private static FakeHubServer StartHub(string masterKey)
        {
            var server = new FakeHubServer();
            // A 32-byte company key, sent encrypted with the master key. Connecting with a
            // different key is expected to throw InvalidMasterKeyHubException.
            byte[] companyKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            server.On("GET /api/hub/v1/server-information", _ => "{\"result\":1,\"data\":{\"version\":\"2023.1\"}}");
            server.On("POST /api/hub/v1/tokens", _ => JsonConvert.SerializeObject(new
            {
                result = 1,
                data = new { userAccount = new { user = new { id = Guid.NewGuid(), displayName = "Ann" } }, encryptedCompanyKey = DataEncryptionManager.EncryptDataWithPassword(companyKey, masterKey) }
            }));
            server.On("GET /api/hub/v1/repositories", _ => "{\"result\":1,\"data\":[{\"id\":\"" + VaultID + "\",\"name\":\"Vault A\"}]}");
            // The response data is the request body itself, so added.Data is the entry exactly as
            // it was sent.
            server.On("POST /api/hub/v1/folders/" + VaultID + "/child-entries", body => "{\"result\":1,\"data\":" + body + "}");
            return server;
        }

        [Fact]
        public void ConnectListsVaultsAndAddsEntryWithEncryptedPassword()
        {
            using (var server = StartHub("master"))
            {
                HubInstance instance = HubManager.Connect(server.Url, "master", new LucidContext(server.Url));

                var vaults = Exporter.GetVaults(instance);
                Assert.True(vaults.Success);
                Assert.Equal("Vault A", vaults.Data.Single().Name);

                var entry = new VNCEntry { VaultID = VaultID, Name = "web", Host = "host1", Port = 5901 };
                entry.Credential.Password = "secret";
                var added = Importer.AddEntry(instance, entry);

                Assert.True(added.Success);
                // The last recorded body is the latest add. Its password must differ from the
                // plain text and yet decrypt back to "secret" with the instance.
                var sent = JObject.Parse(server.Bodies.Last());
                string sentPassword = (string)sent["Credentials"]["Password"];
                Assert.NotEqual("secret", sentPassword);
                Assert.Equal("secret", instance.DecryptPassword(sentPassword));
                var vnc = Assert.IsType<VNCEntry>(added.Data);
                Assert.Equal("host1", vnc.Host);
                Assert.Equal(5901, vnc.Port);

                var tunnel = new SSHTunnelEntry { VaultID = VaultID, Name = "tunnel", Host = "host2", PrivateKeyData = "KEY" };
                Assert.True(Importer.AddEntry(instance, tunnel).Success);
                // The tunnel's private key is sent as the !PKData property, and its first string
                // value is encrypted the same way.
                var sentKey = JObject.Parse(server.Bodies.Last())["Properties"].Single(p => (string)p["PropertyDefinitionKey"] == "!PKData");
                Assert.Equal("KEY", instance.DecryptPassword((string)sentKey["StringValues"][0]));
            }
        }

        [Fact]
        public void ConnectWithWrongMasterKeyIsRefused()
        {
            using (var server = StartHub("master"))
            {
                Assert.Throws<InvalidMasterKeyHubException>(() => HubManager.Connect(server.Url, "wrong", new LucidContext(server.Url)));
            }
        }

        [Fact]
        public void UnreachableHubGivesNoInstance()
        {
            // With no hub answering, Connect returns null rather than an instance.
            Assert.Null(HubManager.Connect("http://127.0.0.1:1", "master", new LucidContext("http://127.0.0.1:1")));
        }

        [Fact]
        public void EntryUpdateKeepsPropertiesOfTheServerAndAddsNewOnes()
        {
            var existing = new VNCEntry { Host = "old", Port = 5900 }.ToAsset();
            // Removing !UseVNCPwd makes the asset look like one from the server that lacks this
            // property.
            existing.Properties = existing.Properties.Where(p => p.PropertyDefinitionKey != "!UseVNCPwd").ToArray();

            // Passing the existing asset updates the !Host value it already has and adds the
            // missing !UseVNCPwd property.
            var updated = new VNCEntry { Host = "new", Port = 5900, UseVNCPwd = true }.ToAsset(existing);

            Assert.Equal("new", updated.Properties.Single(p => p?.PropertyDefinitionKey == "!Host").StringValues.Single());
            Assert.True(updated.Properties.Single(p => p?.PropertyDefinitionKey == "!UseVNCPwd").BooleanValues.Single());
            Assert.Equal(AssetCredentialsSource.Inline, updated.Credentials.Source);
        }

        [Fact]
        public void VNCEntryKeepsItsSettingsWhenSaved()
        {
            // A round trip from entry to asset and back through the constructor.
            var vnc = new VNCEntry(new VNCEntry { Host = "host1", Port = 5901, Fullscreen = true, ColorDepth = 16 }.ToAsset());

            Assert.True(vnc.Fullscreen);
            Assert.Equal(16, vnc.ColorDepth);
        }

        [Fact]
        public void RDPAndWebsiteEntriesKeepTheirSettingsWhenSaved()
        {
            var rdp = new RDPEntry(new RDPEntry { HostName = "host1", GwHostname = "gateway1", UsesPrinters = true, ScrSize = 3 }.ToAsset());
            Assert.Equal("gateway1", rdp.GwHostname);
            Assert.True(rdp.UsesPrinters);
            Assert.Equal(3, rdp.ScrSize);

            var website = new WebsiteEntry { Urls = new[] { "https://site1" } };
            website.CustomFields.Add(new PropCustomField { Name = "pin", Value = "1234" });
            var loaded = new WebsiteEntry(website.ToAsset());
            Assert.Equal("1234", loaded.CustomFields.Single(field => field.Name == "pin").Value);
        }

        [Fact]
        public void ComputerEntryReadsItsHostNameAfterOtherProperties()
        {
            var asset = new ComputerEntry { Computer = "pc1" }.ToAsset();
            // Putting !Other first means the constructor cannot rely on the host being the first
            // property.
            asset.Properties = new[] { new AssetProperty("!Other", AssetPropertyType.String, "x") }.Concat(asset.Properties).ToArray();

            Assert.Equal("pc1", new ComputerEntry(asset).Computer);
        }

        [Fact]
        public void EntrySecurityDefaultsToEveryEntryRightAndFollowsTheUsersRole()
        {
            var security = new EntrySecurityOverride(new AssetPermission[0], new string[0], SecurityRoleOverride.Default);
            // A default override with no permissions or users still lists 16 permissions.
            Assert.Equal(16, security.Permissions.Count);

            var reader = new HubUser(new AssetUserID { ID = Guid.NewGuid(), DisplayName = "Bob" }) { SecurityRights = ReaderRole.ToHubSecurityRights() };
            security.UpdateSecurityRights(reader);

            // Sorted so the comparison does not depend on the order of the permission list.
            var granted = security.Permissions.Where(p => p.Users.Contains(reader)).Select(p => p.SecurityRightKey.Value).OrderBy(v => v);
            Assert.Equal(new[] { "!EditSecu", "!View", "!ViewAttach", "!ViewHdbk", "!ViewSecu" }, granted);
        }

        [Fact]
        public void QueryArgumentsSendOnlyTheSetValues()
        {
            // Unset arguments give an empty string with no question mark, and one set value gives
            // a single pair.
            Assert.Equal(string.Empty, QueryArguments.ToQueryString(new GetEntryQueryArguments()));
            Assert.Equal("?includeSensitiveData=true", QueryArguments.ToQueryString(new GetEntryQueryArguments { IncludeSensitiveData = true }));
        }
    }
}
