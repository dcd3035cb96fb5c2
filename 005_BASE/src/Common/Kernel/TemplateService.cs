/*
 * Builds Connection objects from templates by forwarding to the registered ITemplateService, which
 * is resolved afresh on each call. A default-type template can be requested by a template type id
 * string, optionally with a sub-template id. It can also be requested by a typed connection enum
 * plus a sub-type string. Other calls create an entry from a template id or one of the personal
 * credential or private-key entries. This class holds no templates itself: the Templates list is
 * read from the service each time.
 */
namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Business.Entities;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Services;

    // Static access to the registered ITemplateService (see ServiceContainer).
    public static partial class TemplateService
    {
        public static ITemplateService Instance => ServiceContainer.Resolve<ITemplateService>();

        /// <summary>
        /// Read from the service on every access, and this class keeps no reference to the list
        /// between reads.
        /// </summary>
        public static SortableBindingList<Connection> Templates
        {
            get => Instance.Templates;
        }

        /// <summary>
        /// reset defaults to false here and in the overload below; allowNull and currentGroup are
        /// passed through unchanged, so their effect is decided by the service.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, bool allowNull, string currentGroup, bool reset = false) => Instance.CreateDefaultTypeTemplate(defaultTemplateTypeId, allowNull, currentGroup, reset);

        /// <summary>
        /// The same as the overload above, with a subTemplateId added between the type id and
        /// allowNull.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, bool allowNull, string currentGroup, bool reset = false) => Instance.CreateDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId, allowNull, currentGroup, reset);

        /// <summary>
        /// These five overloads are chosen at compile time by the static type of connectionType:
        /// ConnectionType, GroupConnectionType, DataEntryConnectionType,
        /// CredentialResolverConnectionType or DocumentConnectionType. None of them takes reset.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(ConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => Instance.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);

        public static Connection CreateDefaultTypeTemplate(GroupConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => Instance.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);

        public static Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => Instance.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);

        public static Connection CreateDefaultTypeTemplate(CredentialResolverConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => Instance.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);

        public static Connection CreateDefaultTypeTemplate(DocumentConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup) => Instance.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);

        /// <summary>
        /// Takes the template's id as a string; what happens for an unknown id is up to the
        /// service.
        /// </summary>
        public static Connection CreateFromTemplate(string id) => Instance.CreateFromTemplate(id);

        /// <summary>
        /// allowNull defaults to false for both personal-entry creators.
        /// </summary>
        public static Connection CreateMyPersonalCredentials(bool allowNull = false) => Instance.CreateMyPersonalCredentials(allowNull);

        public static Connection CreateMyPersonalPrivateKey(bool allowNull = false) => Instance.CreateMyPersonalPrivateKey(allowNull);
    }
}
