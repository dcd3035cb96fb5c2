using System;
using Daldevel.Hub.Interoperability.Api;
using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Entities.Authentication;

namespace Daldevel.Hub.Interoperability.Manager
{
    /// <summary>
    /// Builds connected hub instances. Only HubV2Instance is created.
    /// </summary>
    public static class HubManager
    {
        #region Connection

        /// <summary>
        /// Trigger the authentication process requiring the hub Host and the hub masterkey
        /// </summary>
        /// <param name="hubHost"></param>
        /// <param name="masterkey"></param>
        /// <param name="lucidContext"></param>
        /// <returns></returns>
        public static HubInstance Connect(string hubHost, string masterkey, LucidContext lucidContext)
        {
            // The raw host is used for the server query, and the normalized one is used for the
            // API.
            var serverInformation = GetServerInformation(hubHost);
            // All trailing slashes are removed first, so "host//" and "host" both become
            // "host/api".
            var hubHostValidated = hubHost.TrimEnd('/') + "/api";

            // A failed server query makes Connect return null instead of throwing, so callers must
            // check the result.
            if (serverInformation == null)
                return null;

            var hubV2 = new HubV2Instance(serverInformation);
            hubV2.Connect(hubHostValidated, masterkey, lucidContext);

            return hubV2;
        }

        /// <summary>
        /// Restore an hub connection
        /// </summary>
        /// <param name="hubHost"></param>
        /// <param name="tokenId"></param>
        /// <param name="sessionKey">The session key is a byte array used to encrypt exchange to the server</param>
        /// <returns></returns>
        public static HubInstance RestoreConnection(string hubHost, string tokenId, byte[] sessionKey, LucidContext lucidContext)
        {
            // The token and session key come from an existing session and are passed on unchanged.
            var serverInformation = GetServerInformation(hubHost);
            var hubHostValidated = hubHost.TrimEnd('/') + "/api";

            var hubV2 = new HubV2Instance(serverInformation);
            hubV2.Restore(hubHostValidated, tokenId, sessionKey, lucidContext);

            return hubV2;
        }

        /// <summary>
        /// Returns the server information
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        private static AssetServerInformation GetServerInformation(string host)
        {
            InfoDataEntity<AssetServerInformation> serverInformation = ServerInformationApi.GetServerInformation(host);

            if (serverInformation.Result != SaveResult.Success)
                return null;

            return serverInformation.Data;
        }
        #endregion
    }
}
