/*
 * Holds per-user state looked up by CurrentUserEmail: the key pair and encrypted private key that
 * unwrap the hub key, and the LucidContext whose tokens HubClientDelegate reads and overwrites.
 */
using Daldevel.Cryptography;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using System;
using System.Net.Http;

namespace Daldevel.Hub.Core.Authentication
{
    public class LucidAuthenticationInformation
    {
        public string Authority { get; set; }
        public string CurrentUserEmail { get; set; }
        public Guid CurrentUserId { get; set; }
        public string EncryptedUserPrivateKey { get; set; }
        public HttpClient HttpClient { get; set; }
        public KeyPair KeyPair { get; set; }
        public LucidContext LucidContext { get; set; }
        public string TokenEndpoint { get; set; }
    }
}
