/*
 * Builds name ids by joining a kind prefix, the enum value's name and the sub-type. There is one
 * overload per kind enum, so the argument's static type picks the prefix. No separator is inserted
 * between the three parts.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Name ids of entry types: a kind prefix, the type and its sub-type (e.g. "ConnectionRDPConfigured",
    /// "CredentialDefault"). They key type images and exclusions across kinds of entries.
    /// </summary>
    public static class NameIDManager
    {
        public static string GetNameID(ConnectionType connectionType, string connectionSubType)
        {
            // The enum member's name becomes part of the id, so renaming a member changes every id
            // built from it. A value with no named member contributes its number instead.
            return Build("Connection", connectionType.ToString(), connectionSubType);
        }

        public static string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            return Build("Credential", connectionType.ToString(), connectionSubType);
        }

        public static string GetNameID(DataEntryConnectionType connectionType, string connectionSubType)
        {
            return Build("DataEntry", connectionType.ToString(), connectionSubType);
        }

        public static string GetNameID(DocumentConnectionType connectionType, string connectionSubType)
        {
            return Build("Document", connectionType.ToString(), connectionSubType);
        }

        public static string GetNameID(GroupConnectionType connectionType, string connectionSubType)
        {
            return Build("Group", connectionType.ToString(), connectionSubType);
        }

        /// <summary>
        /// Session tools take the prefix "MacroScript" rather than one matching their enum's name.
        /// </summary>
        public static string GetNameID(SessionToolConnectionType connectionType, string connectionSubType)
        {
            return Build("MacroScript", connectionType.ToString(), connectionSubType);
        }

        public static string GetNameID(SyncConnectionType connectionType, string connectionSubType)
        {
            return Build("Sync", connectionType.ToString(), connectionSubType);
        }

        /// <summary>
        /// Takes a VPN application and its application sub-type in place of a connection type and
        /// sub-type, joined the same way.
        /// </summary>
        public static string GetNameID(VPNApplication application, string applicationSubType)
        {
            return Build("VPN", application.ToString(), applicationSubType);
        }

        private static string Build(string prefix, string type, string subType)
        {
            // A null sub-type adds nothing, so null and empty give the same id: "Group", "Server",
            // null yields "GroupServer".
            return prefix + type + (subType ?? string.Empty);
        }
    }
}
