/*
 * Contributor role rights. It reuses the Operator vault rights and adds nine entry rights on top
 * of the Operator entry rights. ToHubSecurityRights packages both lists into a CustomRole.
 */
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security.RoleModels
{
    public class ContributorRole : CustomRole
    {
        /// <summary>
        /// Operator forwards to Reader, so this returns ReaderRole's shared static list itself, not
        /// a copy.
        /// </summary>
        public static List<SecurityRightDefinition> VaultRights => OperatorRole.VaultRights;
        /// <summary>
        /// A new list is built on each read: 9 own rights plus Operator's 6, which are UsePassword
        /// and Reader's 5, giving 15. That is every default entry right except
        /// ClearPasswordHistory.
        /// </summary>
        public static List<SecurityRightDefinition> EntryRights
        {
            get
            {
                var entryRights = new List<SecurityRightDefinition>
                {
                    SecurityRightDefinition.AddRightKey,
                    SecurityRightDefinition.EditRightKey,
                    SecurityRightDefinition.DeleteRightKey,
                    SecurityRightDefinition.ViewPasswordRightKey,
                    SecurityRightDefinition.ViewPasswordHistoryKey,
                    SecurityRightDefinition.ManageAttachmentsRightKey,
                    SecurityRightDefinition.ManageHandbookRightKey,
                    SecurityRightDefinition.ViewLogsRightKey,
                    SecurityRightDefinition.ViewHistoryRightKey
                };
                entryRights.AddRange(OperatorRole.EntryRights);
                return entryRights;
            }
        }

        /// <summary>
        /// The new modifier hides the base static method, so this version runs only when it is
        /// called through ContributorRole.
        /// </summary>
        public static new CustomRole ToHubSecurityRights()
        {
            return CustomRole.ToHubSecurityRights(VaultRights, EntryRights);
        }
    }
}
