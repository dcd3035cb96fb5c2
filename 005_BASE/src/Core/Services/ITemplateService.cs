/*
 * Declares the contract for managing connection templates as Connection objects. It keeps separate
 * lists for local and shared templates, plus a Templates list. It adds and removes templates in
 * each list, finds templates by id or name, and builds new connections either from a template or
 * from a default template per connection type. It extends IService.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface ITemplateService : IService
    {
        SortableBindingList<Connection> LocalTemplates { get; }
        SortableBindingList<Connection> SharedTemplates { get; }
        SortableBindingList<Connection> Templates { get; }

        void AddLocalTemplate(Connection connection);
        /// <summary>
        /// addConnection defaults to true, so callers must pass false explicitly to leave out the
        /// step that flag controls.
        /// </summary>
        void AddSharedTemplate(Connection connection, bool addConnection = true);
        /// <summary>
        /// Each flag selects one group of settings to take from source into destination. All flags
        /// default to true except applyVPN and applyCustomImage, which default to false and must be
        /// requested explicitly.
        /// </summary>
        void ApplySpecificSettingsToTemplate(Connection destination, Connection source, bool applyHost = true, bool applyUsername = true, bool applyDomain = true, bool applyPassword = true, bool applyDescription = true, bool applyGroup = true, bool applyVPN = false, bool applyInformation = true, bool applyCustomImage = false);

        /// <summary>
        /// These string-keyed overloads identify the default template by type id and optional
        /// sub-template id, and only they accept reset, which defaults to false. allowNull tells
        /// the implementation whether the caller can accept a null result.
        /// </summary>
        Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, bool allowNull, string currentGroup, bool reset = false);
        Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, bool allowNull, string currentGroup, bool reset = false);
        /// <summary>
        /// The typed overloads take one value per kind of connection type (connection, group, data
        /// entry, credential resolver, document) plus a sub-type string, and offer no reset option.
        /// </summary>
        Connection CreateDefaultTypeTemplate(ConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);
        Connection CreateDefaultTypeTemplate(GroupConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);
        Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);
        Connection CreateDefaultTypeTemplate(CredentialResolverConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);
        Connection CreateDefaultTypeTemplate(DocumentConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);
        Connection CreateFromTemplate(string id);
        /// <summary>
        /// Both personal-credential factories default allowNull to false.
        /// </summary>
        Connection CreateMyPersonalCredentials(bool allowNull = false);
        Connection CreateMyPersonalPrivateKey(bool allowNull = false);

        Connection FindTemplate(string id);

        string GetTemplateName(Connection connection);

        /// <summary>
        /// subTemplateId is optional here and in HasDefaultTypeTemplate, whereas
        /// ResetDefaultTypeTemplate takes only the type id.
        /// </summary>
        bool EditDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId = null);

        bool HasDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId = null);

        void RemoveLocalTemplate(Connection connection);
        void RemoveSharedTemplate(Connection connection);
        void ResetDefaultTypeTemplate(string defaultTemplateTypeId);

        CredentialMyPersonalCredentialResolver ResolveMyDefaultCredentials();

        /// <summary>
        /// Every parameter is optional, and templates defaults to null.
        /// </summary>
        Connection SelectTemplate(bool keepId = false, Connection[] templates = null, bool isOpenWithParameters = false);

        void SetTemplateSourceID(Connection connection, bool resetID);

        Connection FindTemplateByName(string name);
    }
}
