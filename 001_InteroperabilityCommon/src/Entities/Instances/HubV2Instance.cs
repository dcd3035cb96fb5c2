/*
 * Connects to a hub server through a REST client, logs in to obtain tokens and the user account,
 * and decrypts the company key with the supplied master key. That key, held in companyKey, is the
 * only key used by every file, password and sensitive-property encrypt or decrypt method here.
 * Connect must therefore succeed before any of those methods is called.
 */
using System;
using System.Linq;

using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Api;
using Daldevel.Hub.Interoperability.Entities.Authentication;
using Daldevel.Hub.Interoperability.Cryptography;
using Daldevel.Hub.Interoperability.Exceptions;

namespace Daldevel.Hub.Interoperability.Entities.Instances
{
    public class HubV2Instance : HubInstance
    {
        /// <summary>
        /// Stays null until Connect succeeds, which is the only place it is set.
        /// </summary>
        private byte[] companyKey;

        public HubV2Instance(AssetServerInformation serverInformation) : base(serverInformation)
        {

        }

        public override void Connect(string baseAddress, string masterkey, LucidContext lucidContext)
        {
            // The client and API wrapper are created first because the token request below goes
            // through them.
            restClient = new RestClient(baseAddress, lucidContext, serverInformation);
            interoperabilityComponent = new Api.InteroperabilityApi(restClient);

            // Sends an empty AssetLogin; any result other than Ok becomes a HubException carrying
            // the server's messages and result code.
            var loginTokens = interoperabilityComponent.Tokens.Create(new AssetLogin());
            if (loginTokens.Result != Common.SaveResult.Ok)
            {
                throw new HubException(loginTokens.ErrorMessage, loginTokens.DetailedErrorMessage, loginTokens.Result);
            }

            currentUser = new HubUser(loginTokens.Data.UserAccount.User);

            try
            {
                // Required for regular connection, but is not usable if the instance was restored from a saved session
                companyKey = DataEncryptionManager.DecryptDataWithPassword(loginTokens.Data.EncryptedCompanyKey, masterkey);

                // A null or empty key is treated the same as a wrong master key.
                if (companyKey == null || companyKey.Length == 0)
                {
                    throw new InvalidMasterKeyHubException("Invalid masterkey");
                }
            }
            catch (Exception)
            {
                // Any failure while decrypting, including the exception thrown just above, is
                // rethrown as a fresh InvalidMasterKeyHubException, so callers see one error type
                // for a bad master key.
                throw new InvalidMasterKeyHubException("Invalid masterkey");
            }
        }

        public override void Restore(string baseAddress, string tokenId, byte[] sessionKey, LucidContext lucidContext)
        {
            throw new NotImplementedException();
        }

        // Encoding & decoding methods
        public override byte[] DecryptFile(byte[] fileToDecrypt)
        {
            return DataEncryptionManager.DecryptFileV2(fileToDecrypt, companyKey);
        }

        public override string DecryptPassword(string password)
        {
            return DataEncryptionManager.DecryptPasswordV2(password, companyKey);
        }

        public override byte[] EncryptFile(byte[] fileToEncrypt)
        {
            return DataEncryptionManager.EncryptFileV2(fileToEncrypt, companyKey);
        }

        public override string EncryptPassword(string password)
        {
            return DataEncryptionManager.EncryptPasswordV2(password, companyKey, null);
        }

        protected override void DecryptAssetPropertySensitiveData(AssetEntry entry)
        {
            // Rewrites the entry in place. Each sensitive property with a values array gets a new
            // one-element array holding the decryption of its first value, so {"a","b"} becomes
            // {decrypt("a")}. An empty array would make First throw.
            for (var i = 0; i < entry.Properties.Length; i++)
            {
                var property = entry.Properties[i];

                if (property.IsSensitive && property.StringValues != null)
                {
                    entry.Properties[i].StringValues = new string[] { DataEncryptionManager.DecryptPasswordV2(property.StringValues.First(), companyKey) };
                }
            }
        }

        protected override void EncryptAssetPropertySensitiveData(AssetEntry entry)
        {
            // Mirrors the decrypt loop: only the first value of each sensitive property is
            // encrypted and kept.
            for (var i = 0; i < entry.Properties.Length; i++)
            {
                var property = entry.Properties[i];

                if (property.IsSensitive && property.StringValues != null)
                {
                    entry.Properties[i].StringValues = new string[] { DataEncryptionManager.EncryptPasswordV2(property.StringValues.First(), companyKey, null) };
                }
            }
        }
    }
}
