using Daldevel.Hub.Interoperability.Common;

namespace Daldevel.Hub.Interoperability.Api
{
    /// <summary>
    /// Endpoint group of the Hub that the program names in InteroperabilityApi but does not call yet.
    /// </summary>
    public class SecurityRightApi
    {
        private RestClient RestClient { get; set; }

        public SecurityRightApi(RestClient restClient)
        {
            this.RestClient = restClient;
        }
    }
}
