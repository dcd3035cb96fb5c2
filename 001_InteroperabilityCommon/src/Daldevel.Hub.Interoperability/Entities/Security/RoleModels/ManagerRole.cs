/*
 * Manager role rights, the broadest of the shown roles. Its lists extend the Contributor lists and
 * together match the default vault and entry right sets used by the security overrides.
 */
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security.RoleModels
{
    public class ManagerRole : CustomRole
    {
        /// <summary>
        /// 4 own rights plus Contributor's 3 (which are Reader's) gives 7, the same keys as the
        /// vault default set. A new list is built on each read.
        /// </summary>
        public static List<SecurityRightDefinition> VaultRights
        {
            get
            {
                var vaultRights = new List<SecurityRightDefinition>
                {
                    SecurityRightDefinition.EditRightKey,
                    SecurityRightDefinition.DeleteRightKey,
                    SecurityRightDefinition.ViewLogsRightKey,
                    SecurityRightDefinition.ViewHistoryRightKey
                };
                vaultRights.AddRange(ContributorRole.VaultRights);
                return vaultRights;
            }
        }
        /// <summary>
        /// ClearPasswordHistory plus Contributor's 15 gives 16, the full entry default set.
        /// </summary>
        public static List<SecurityRightDefinition> EntryRights
        {
            get
            {
                var entryRights = new List<SecurityRightDefinition>
                {
                    SecurityRightDefinition.ClearPasswordHistoryKey
                };
                entryRights.AddRange(ContributorRole.EntryRights);
                return entryRights;
            }
        }

        public static new CustomRole ToHubSecurityRights()
        {
            return CustomRole.ToHubSecurityRights(VaultRights, EntryRights);
        }
    }
}
