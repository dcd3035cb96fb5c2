/*
 * Rights container whose vault and entry lists are what the user-reconciliation code in the
 * security overrides checks; the role subclasses fill it through the protected factory.
 */
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Security.Definitions;

namespace Daldevel.Hub.Interoperability.Entities.Security.RoleModels
{
    public class CustomRole
    {
        public List<SecurityRightDefinition> VaultRights { get; set; }
        public List<SecurityRightDefinition> EntryRights { get; set; }

        /// <summary>
        /// Stores the given lists without copying them. For Reader, Operator and Contributor vault
        /// rights, that list is ReaderRole's static field, so changes made through the returned
        /// role reach the shared list.
        /// </summary>
        protected static CustomRole ToHubSecurityRights(List<SecurityRightDefinition> VaultRightsRole,
            List<SecurityRightDefinition> EntryRightsRole)
        {
            return new CustomRole
            {
                VaultRights = VaultRightsRole,
                EntryRights = EntryRightsRole
            };
        }
    }
}
