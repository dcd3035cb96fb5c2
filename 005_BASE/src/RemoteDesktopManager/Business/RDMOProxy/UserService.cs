using System;

namespace Daldevel.Cloud.ApiWrapper.Models
{
    /// <summary>A service the cloud account can reach (a Hub instance): its name and address.</summary>
    [Serializable]
    public class UserService
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Url { get; set; }

        public override string ToString() => string.IsNullOrEmpty(Name) ? Url : Name;
    }
}
