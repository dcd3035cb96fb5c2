using System;

namespace Daldevel.RemoteDesktopManager.Business.Models.DPS
{
    /// <summary>The credentials held by a credential entry of a server vault, as the server gives them for use.</summary>
    [Serializable]
    public class CredentialEntryDetails
    {
        public string Domain { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public string UserName { get; set; }
    }
}
