/*
 * Wraps a hub vault for list display, where ToString shows the vault's name, or an empty string
 * when no vault is set.
 */
using System.ComponentModel;
using Daldevel.Hub.Interoperability.Entities;

namespace Daldevel.RemoteDesktopManager.Controls
{
    [DesignTimeVisible(false)]
    public class HubVaultItem
    {
        public HubVault HubVault { get; set; }

        public override string ToString()
        {
            if (this.HubVault == null)
            {
                return string.Empty;
            }
            return this.HubVault.Name;
        }
    }
}
