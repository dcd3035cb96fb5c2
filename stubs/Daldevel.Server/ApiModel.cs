// Stands in for the Remote Desktop Manager Server's API wrapper library (Daldevel.Server.ApiWrapper): the base of
// the server's data objects that the program only passes along. Fields the program does not read are kept as they
// came (JSON extension data), so that an object read from the server and sent back loses nothing.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Daldevel.Server.ApiWrapper
{
    public abstract class ApiModel
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Values { get; set; } = new Dictionary<string, JToken>();
    }
}
