/*
 * A plain pair of vault and entry right lists, with the same shape as CustomRole.
 */
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security.RoleModels
{
    public class HubSecurityRights
    {
        public List<SecurityRightDefinition> VaultRights { get; set; }
        public List<SecurityRightDefinition> EntryRights { get; set; }
    }
}
