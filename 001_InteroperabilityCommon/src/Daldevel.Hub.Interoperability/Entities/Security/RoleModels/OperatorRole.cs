/*
 * Operator role rights. The vault rights are Reader's unchanged, and the entry rights are Reader's
 * plus UsePassword.
 */
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security.RoleModels
{
    public class OperatorRole : CustomRole
    {
        /// <summary>
        /// Returns ReaderRole's list by reference, not a copy.
        /// </summary>
        public static List<SecurityRightDefinition> VaultRights => ReaderRole.VaultRights;
        
        /// <summary>
        /// A new list on each read: UsePassword plus Reader's 5, giving 6.
        /// </summary>
        public static List<SecurityRightDefinition> EntryRights
        {
            get
            {
                var entryRights = new List<SecurityRightDefinition>
                {
                    SecurityRightDefinition.UsePasswordRightKey,
                };
                entryRights.AddRange(ReaderRole.EntryRights);
                return entryRights;
            }
        }

        public static new CustomRole ToHubSecurityRights()
        {
            return CustomRole.ToHubSecurityRights(VaultRights, EntryRights);
        }
    }
}
