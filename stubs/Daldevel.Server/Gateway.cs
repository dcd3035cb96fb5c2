// Stands in for the gateway data objects of the Remote Desktop Manager Server's API wrapper
// (Daldevel.Server.ApiWrapper.Models.Gateway): the server's gateways, their health, and access tokens to them.
namespace Daldevel.Server.ApiWrapper.Models.Gateway
{
    public class GatewaySummary : ApiModel
    {
    }

    public class GatewayHealth : ApiModel
    {
    }

    public class TokenContainer : ApiModel
    {
    }
}
