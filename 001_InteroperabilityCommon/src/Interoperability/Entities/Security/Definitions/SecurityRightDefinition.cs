/*
 * Models a fixed set of security right keys as value objects, each wrapping a string such as
 * "!View". Every static property builds a fresh instance, so identity never matters: equality,
 * hashing and lookup all go through the wrapped Value. GetSecurityRightDefinitions gathers all 22
 * keys into an array, and GetSecurityRightDefinition searches it to map a stored string back to
 * its definition.
 */
using System.Linq;

namespace Daldevel.Hub.Interoperability.Entities.Security.Definitions
{
    public class SecurityRightDefinition
    {
        /// <summary>
        /// Being private, this constructor lets only this class create definitions.
        /// </summary>
        private SecurityRightDefinition(string value)
        {
            Value = value;
        }
        /// <value>string value</value>
        public string Value { get; }

        /// <summary>
        /// Each read returns a new object, so two reads of one key are distinct references; compare
        /// them with Equals, because == is not overloaded and checks references.
        /// </summary>
        public static SecurityRightDefinition ViewRightKey => new SecurityRightDefinition("!View");
        public static SecurityRightDefinition ViewPasswordRightKey => new SecurityRightDefinition("!ViewPwd");
        public static SecurityRightDefinition UsePasswordRightKey => new SecurityRightDefinition("!UsePwd");
        public static SecurityRightDefinition EditRightKey => new SecurityRightDefinition("!Edit");
        public static SecurityRightDefinition AddRightKey => new SecurityRightDefinition("!Add");
        public static SecurityRightDefinition DeleteRightKey => new SecurityRightDefinition("!Delete");
        public static SecurityRightDefinition ViewAttachmentsRightKey => new SecurityRightDefinition("!ViewAttach");
        public static SecurityRightDefinition ManageAttachmentsRightKey => new SecurityRightDefinition("!ManageAttach");
        public static SecurityRightDefinition EditSecurityRightKey => new SecurityRightDefinition("!EditSecu");
        public static SecurityRightDefinition ViewSecurityRightKey => new SecurityRightDefinition("!ViewSecu");
        public static SecurityRightDefinition ViewPasswordHistoryKey => new SecurityRightDefinition("!ViewPwdHist");
        public static SecurityRightDefinition ClearPasswordHistoryKey => new SecurityRightDefinition("!ClearPwdHist");
        public static SecurityRightDefinition ViewHandbookRightKey => new SecurityRightDefinition("!ViewHdbk");
        public static SecurityRightDefinition ManageHandbookRightKey => new SecurityRightDefinition("!ManageHdbk");
        public static SecurityRightDefinition ViewHistoryRightKey => new SecurityRightDefinition("!ViewHist");
        public static SecurityRightDefinition ViewLogsRightKey => new SecurityRightDefinition("!ViewLog");
        public static SecurityRightDefinition AddRepositoryRightKey => new SecurityRightDefinition("!AddRepo");
        public static SecurityRightDefinition ManagePasswordTemplateRightKey => new SecurityRightDefinition("!ManagePwdTemp");
        public static SecurityRightDefinition ManageUserRoleRightKey => new SecurityRightDefinition("!ManageUserRole");
        public static SecurityRightDefinition EditDefinitionsRightKey => new SecurityRightDefinition("!EditDef");
        public static SecurityRightDefinition AddDefinitionsRightKey => new SecurityRightDefinition("!AddDef");
        public static SecurityRightDefinition DeleteDefinitionsRightKey => new SecurityRightDefinition("!DeleteDef");

        /// <summary>
        /// A new array is built on each call, in declaration order, so a caller that changes its
        /// copy affects no other caller.
        /// </summary>
        public static SecurityRightDefinition[] GetSecurityRightDefinitions()
        {
            return new[]
            {
                ViewRightKey, ViewPasswordRightKey, UsePasswordRightKey, EditRightKey, AddRightKey, DeleteRightKey, ViewAttachmentsRightKey,
                ManageAttachmentsRightKey, EditSecurityRightKey, ViewSecurityRightKey, ViewPasswordHistoryKey, ClearPasswordHistoryKey,
                ViewHandbookRightKey, ManageHandbookRightKey, ViewHistoryRightKey, ViewLogsRightKey, AddRepositoryRightKey,
                ManagePasswordTemplateRightKey, ManageUserRoleRightKey, EditDefinitionsRightKey, AddDefinitionsRightKey, DeleteDefinitionsRightKey
            };
        }

        public static SecurityRightDefinition GetSecurityRightDefinition(string securityRight)
        {
            // This is a linear, case-sensitive ordinal scan: "!Edit" matches but "!edit" does not.
            // An unknown or null string gives null.
            return GetSecurityRightDefinitions().FirstOrDefault(sr => sr.Value == securityRight);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A derived type also passes this cast, and it is then compared by Value only.
            var p = obj as SecurityRightDefinition;
            if (p == null)
            {
                return false;
            }

            return Equals(p);
        }

        /// <summary>
        /// Other is not null-checked here. The object overload checks for null before it calls
        /// this.
        /// </summary>
        protected bool Equals(SecurityRightDefinition other)
        {
            return Value == other.Value;
        }

        public override int GetHashCode()
        {
            // The hash comes from Value alone, so definitions that compare equal also hash
            // equally. A null Value hashes to 0.
            return Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            // Returns the raw key, for example "!Edit", which is the form
            // GetSecurityRightDefinition accepts.
            return Value;
        }
    }
}
