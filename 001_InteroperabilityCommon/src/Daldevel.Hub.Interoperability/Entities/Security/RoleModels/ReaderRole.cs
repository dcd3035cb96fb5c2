/*
 * Reader role rights and the base of the role chain, since Operator, Contributor and Manager all
 * build on these two lists.
 */
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security.RoleModels
{
    public class ReaderRole : CustomRole
    {
        #region Properties
        /// <summary>
        /// A public mutable static field. Operator and Contributor return this same instance as
        /// their vault rights, so any change here shows up in all three.
        /// </summary>
        public static List<SecurityRightDefinition> VaultRights = new List<SecurityRightDefinition>
        {
            SecurityRightDefinition.ViewRightKey,
            SecurityRightDefinition.ViewSecurityRightKey,
            SecurityRightDefinition.EditSecurityRightKey
        };

        /// <summary>
        /// The derived roles copy these entries into new lists on every read, so a change here
        /// shows up at their next read.
        /// </summary>
        public static List<SecurityRightDefinition> EntryRights = new List<SecurityRightDefinition>
        {
            SecurityRightDefinition.ViewRightKey,
            SecurityRightDefinition.ViewSecurityRightKey,
            SecurityRightDefinition.EditSecurityRightKey,
            SecurityRightDefinition.ViewHandbookRightKey,
            SecurityRightDefinition.ViewAttachmentsRightKey
        };
        #endregion

        public static new CustomRole ToHubSecurityRights()
        {
            return CustomRole.ToHubSecurityRights(VaultRights, EntryRights);
        }
    }
}
