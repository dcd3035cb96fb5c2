/*
 * Reads and replaces an element's security settings through the same
 * "/hub/v1/elements/{id}/security" route on the shared RestClient. The read issues a GET; the
 * update issues a PUT whose body is the supplied security object and whose reply is read back as
 * the same type wrapped in an InfoDataEntity.
 */
using Daldevel.Hub.Interoperability.Common;
using System;
using System.Globalization;


namespace Daldevel.Hub.Interoperability.Api
{
    public class ElementApi
    {
        private const string RoutePrefix = "/hub/v1/elements/{0}";

        private RestClient RestClient { get; set; }

        public ElementApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }

        public InfoDataEntity<AssetElementSecurity> GetSecurity(Guid elementID)
        {
            var getSecurity = string.Format(CultureInfo.InvariantCulture, "/hub/v1/elements/{0}/security", elementID);
            return RestClient.GetInfoDataRequest<AssetElementSecurity>(getSecurity);
        }

        public InfoDataEntity<AssetElementSecurity> UpdateSecurity(Guid elementID, AssetElementSecurity security)
        {
            var updateSecurity = string.Format(CultureInfo.InvariantCulture, "/hub/v1/elements/{0}/security", elementID);
            return RestClient.PutRequest<AssetElementSecurity, InfoDataEntity<AssetElementSecurity>>(updateSecurity, security);
        }

    }
}
