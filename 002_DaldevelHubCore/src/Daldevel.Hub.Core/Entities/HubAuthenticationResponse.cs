/*
 * Outcome of ConnectToHub; HubClient and HubKey are filled only once the final login step runs.
 */
using Daldevel.Hub.Clients;

namespace Daldevel.Hub.Core.Entities
{
    public class HubAuthenticationResponse
    {
        public HubClient HubClient { get; internal set; }
        public byte[] HubKey { get; set; }
        public bool isSuccess { get; set; }
        public string ErrorMessage { get; set; }
    }
}
