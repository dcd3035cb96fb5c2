using System;
using System.Linq;
using System.Threading.Tasks;
using Daldevel.Cryptography;
using Daldevel.Hub.Core.Authentication;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Newtonsoft.Json;
using Xunit;

namespace RemoteDesktopManager.Tests.Hub
{
    public class HubSignInTests
    {
        /// <summary>
        /// A fixed, known key, so the test can compare the decrypted result byte for byte.
        /// </summary>
        private static readonly byte[] HubKey = Enumerable.Range(0, 32).Select(i => (byte)(i * 7)).ToArray();

        private static FakeHubServer StartHub(string version, string user)
        {
            KeyPair lucidKeys = Managed.GenerateKeyPair();
            KeyPair userKeys = Managed.GenerateKeyPair();
            // The list is static; removing first keeps a previous run from leaving a second entry
            // for the same user.
            LucidAuthenticationManager.LucidAuthenticationInformations.RemoveAll(a => a.CurrentUserEmail == user);
            LucidAuthenticationManager.LucidAuthenticationInformations.Add(new LucidAuthenticationInformation
            {
                CurrentUserEmail = user,
                KeyPair = lucidKeys,
                EncryptedUserPrivateKey = Daldevel.Cryptography.Utils.EncodeToBase64UrlString(Managed.EncryptAsymmetric(userKeys.PrivateKey, lucidKeys.PublicKey)),
                LucidContext = new LucidContext("http://127.0.0.1:1") { Tokens = new LucidTokens { AccessToken = "token" } }
            });

            var server = new FakeHubServer();
            // The version the sign-in checks: 2023.2.0.0 is accepted and 2019.1.0.0 refused.
            server.On("GET /api/healthz", _ => "{\"version\":\"" + version + "\"}");
            server.On("POST /api/authentication/pre-login", _ => JsonConvert.SerializeObject(new
            {
                authenticatedUser = new { isEnabled = true },
                encryptedHubKey = Convert.ToBase64String(Managed.EncryptAsymmetric(HubKey, userKeys.PublicKey))
            }));
            server.On("POST /api/authentication/login", _ => "{}");
            return server;
        }

        [Fact]
        public async Task ConnectToHubOpensTheHubKeyWithTheLucidKeys()
        {
            using (var server = StartHub("2023.2.0.0", "ann@example.test"))
            {
                var response = await HubAuthenticationManager.ConnectToHub(server.Url, "ann@example.test");

                Assert.True(response.isSuccess, response.ErrorMessage);
                Assert.Equal(HubKey, response.HubKey);
            }
        }

        [Fact]
        public async Task ConnectToHubRefusesAnOutdatedHubAndAnUnknownUser()
        {
            using (var server = StartHub("2019.1.0.0", "bob@example.test"))
            {
                Assert.False((await HubAuthenticationManager.ConnectToHub(server.Url, "bob@example.test")).isSuccess);
                // No lucid information is stored for this user.
                Assert.Equal("Could not find lucid authentication", (await HubAuthenticationManager.ConnectToHub(server.Url, "nobody@example.test")).ErrorMessage);
            }
        }
    }
}
