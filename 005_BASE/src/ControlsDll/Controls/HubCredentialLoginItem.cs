/*
 * Holds a connection ID, a logged-in flag and a hub client that is read from the kernel's service
 * proxy on first access.
 */
using System;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Controls
{
    public class HubCredentialLoginItem
    {
        private IRDMOClient hubClient;

        public Guid ConnectionID { get; set; }
        public IRDMOClient HubClient
        {
            get
            {
                // After the first read the same cached instance is returned, even if the kernel's
                // proxy is replaced later.
                if (this.hubClient == null)
                {
                    this.hubClient = Kernel.RDMOService.WebProxy;
                }
                return this.hubClient;
            }
        }
        public bool IsLogged { get; set; }
    }
}
