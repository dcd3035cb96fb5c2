/*
 * Gives the name ids of each family of entry types by handing the type and its sub type to
 * NameIDManager; the service itself holds no state. The six overloads differ only in the enum they
 * take, and the compiler picks one from the static type of the argument.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>The stable name ids of the entry types (see <see cref="NameIDManager"/>).</summary>
    public class NameIDService : INameIDService
    {
        public string ServiceName => nameof(NameIDService);

        /// <summary>
        /// Each overload returns whatever the manager gives, with no check or change of its own, so
        /// the sub type reaches the manager as it was passed.
        /// </summary>
        public string GetNameID(CredentialResolverConnectionType connectionType, string connectionSubType) => NameIDManager.GetNameID(connectionType, connectionSubType);

        public string GetNameID(DocumentConnectionType connectionType, string connectionSubType) => NameIDManager.GetNameID(connectionType, connectionSubType);

        public string GetNameID(GroupConnectionType connectionType, string connectionSubType) => NameIDManager.GetNameID(connectionType, connectionSubType);

        public string GetNameID(DataEntryConnectionType connectionType, string connectionSubType) => NameIDManager.GetNameID(connectionType, connectionSubType);

        public string GetNameID(ConnectionType connectionType, string connectionSubType) => NameIDManager.GetNameID(connectionType, connectionSubType);

        public string GetNameID(SyncConnectionType connectionType, string connectionSubType) => NameIDManager.GetNameID(connectionType, connectionSubType);
    }
}
