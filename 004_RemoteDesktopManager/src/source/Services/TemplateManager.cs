/*
 * Manages connection templates and per-user default entries, keeping local templates in the saved
 * options and shared templates in an in-memory list whose entries are also added to or deleted
 * from the current data source. Default type templates are files named from a type ID (and
 * optional sub-template ID); when no file exists, a fresh connection is built from the first
 * matching type descriptor. The personal credential and personal private-key entries each live in
 * a single file that is decrypted with the master key on load and exported again after editing.
 * Editing flows create or load an entry, show the connection editor, and persist only when the
 * editor reports a change. Instances made from a template are copies stamped with the template's
 * ID as their source and given new IDs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows.Forms;

using Core;
using Daldevel.Cryptography;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class TemplateManager
    {
        #region Constants & Fields

        /// <summary>
        /// In-memory store for shared templates. It starts empty and is filled only through
        /// AddSharedTemplate; RemoveSharedTemplate and AddSharedTemplate's same-ID replacement take
        /// entries out.
        /// </summary>
        private static readonly SortableBindingList<Connection> sharedTemplates = new SortableBindingList<Connection>();

        #endregion

        #region Properties

        /// <summary>
        /// Checks run in order and the first match decides. No data source gives false. A
        /// non-enterprise edition gives true. On enterprise, the local, cloud and offline data
        /// source types give true. Any other enterprise data source defers to the data source's
        /// AllowLocalTemplates setting.
        /// </summary>
        public static bool IsLocalTemplateSupported
        {
            get
            {
                if (DataSourceManager.DataSource == null)
                {
                    return false;
                }

                if (!RegistrationManager.IsEnterpriseEdition)
                {
                    return true;
                }

                if (DataSourceManager.DataSource.DataSourceType == DataSourceType.LocalDataSource ||
                    DataSourceManager.DataSource.DataSourceType == DataSourceType.RDMCloud ||
                    DataSourceManager.DataSource.DataSourceType == DataSourceType.Offline)
                {
                    return true;
                }

                return DataSourceManager.DataSourceSettings.AllowLocalTemplates;
            }
        }

        /// <summary>
        /// Shared templates need a data source, the enterprise edition and the data source's
        /// AllowSharedTemplates setting; missing any one gives false.
        /// </summary>
        public static bool IsSharedTemplateSupported
        {
            get
            {
                if (DataSourceManager.DataSource == null)
                {
                    return false;
                }

                if (!RegistrationManager.IsEnterpriseEdition)
                {
                    return false;
                }

                return DataSourceManager.DataSourceSettings.AllowSharedTemplates;
            }
        }

        /// <summary>
        /// Returns the options' own list, so additions and removals made through it change the
        /// options directly; only the Add/RemoveLocalTemplate methods also save them.
        /// </summary>
        public static SortableBindingList<Connection> LocalTemplates
        {
            get { return OptionManager.Options.Templates; }
        }

        public static SortableBindingList<Connection> SharedTemplates
        {
            get { return sharedTemplates; }
        }

        /// <summary>
        /// Builds a new list on every call, with shared templates first and then local ones, before
        /// sorting. Callers can reorder or add to the result without touching either store, but the
        /// Connection objects inside are the same instances. The sort is ordinal, so upper-case
        /// names come before lower-case ones: "Zeta" sorts ahead of "alpha".
        /// </summary>
        public static SortableBindingList<Connection> Templates
        {
            get
            {
                SortableBindingList<Connection> list = new SortableBindingList<Connection>();
                list.AddRange(SharedTemplates);
                list.AddRange(LocalTemplates);
                list.Sort(new Comparison<Connection>((aConnection1, aConnection2) => string.Compare(StringUtils.NullToEmpty(aConnection1.TemplateName), aConnection2.TemplateName, StringComparison.Ordinal)));

                return list;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Removing first keeps a connection that is already present from being listed twice. The
        /// null guard comes after that call because RemoveLocalTemplate ignores null. The options
        /// are saved twice on this path: once by the removal and once after the add.
        /// </summary>
        public static void AddLocalTemplate(Connection connection)
        {
            RemoveLocalTemplate(connection);

            if (connection == null)
            {
                return;
            }

            connection.SharedTemplate = false;
            connection.LocalTemplate = true;

            OptionManager.Options.Templates.Add(connection);
            OptionManager.SaveOptions();
        }

        /// <summary>
        /// Any shared template with the same ID is replaced rather than duplicated. When
        /// addConnection is false, only the in-memory list changes and the data source is not
        /// written.
        /// </summary>
        public static void AddSharedTemplate(Connection connection, bool addConnection = true)
        {
            if (connection == null)
            {
                return;
            }

            connection.SharedTemplate = true;
            connection.LocalTemplate = false;

            Connection templateOld = FindSharedTemplate(connection.ID.ToString());
            if (templateOld != null)
            {
                SharedTemplates.Remove(templateOld);
            }

            if (addConnection)
            {
                ConnectionManager.AddConnection(ConnectionManager.DataSource, connection, true);
            }

            SharedTemplates.Add(connection);
        }

        /// <summary>
        /// Copies the chosen parts of source onto destination. Name, Parent and, at the very end,
        /// ID are copied regardless of the flags. Null on either side leaves both objects
        /// untouched.
        /// </summary>
        public static void ApplySpecificSettingsToTemplate(Connection destination, Connection source,
            bool applyHost = true, bool applyUsername = true, bool applyDomain = true, bool applyPassword = true,
            bool applyDescription = true, bool applyGroup = true, bool applyVPN = false,
            bool applyInformation = true, bool applyCustomImage = false)
        {
            if (destination == null || source == null)
            {
                return;
            }

            destination.Name = source.Name;
            destination.Parent = source.Parent;

            if (applyHost)
            {
                // Web browser entries keep their address in HostFull, and every other connection
                // type uses Host. Both the source read and the destination write follow that rule.
                string host = source.ConnectionType == ConnectionType.WebBrowser ? source.HostFull : source.Host;
                string destinationHost = destination.ConnectionType == ConnectionType.WebBrowser
                    ? destination.HostFull
                    : destination.Host;
                // With no destination host, the source host is copied as is. Without any variable
                // in the destination host, that text is also replaced by the source host.
                if (destinationHost != null)
                {
                    // The destination's host acts as a pattern. For example, if the destination
                    // host is the host variable followed by ":8080" and the source host is
                    // "srv01", the result is "srv01:8080".
                    if (destinationHost.Contains(VariableManager.HostVariable))
                    {
                        host = destinationHost.Replace(VariableManager.HostVariable, host);
                    }

                    // The host-without-domain value is computed from the host as it stands at this
                    // point, which may already be the substituted text from the previous step.
                    if (destinationHost.Contains(VariableManager.HostWithoutDomainVariable))
                    {
                        string hostWithoutDomain = VariableManager.GetHostWithoutDomain(host);
                        host = destinationHost.Replace(VariableManager.HostWithoutDomainVariable,
                            hostWithoutDomain);
                    }

                    if (destinationHost.Contains(VariableManager.RemoteManagementServerHostVariable))
                    {
                        string remoteManagementHost;
                        Uri sourceRemoteManagementUrl;
                        if (Uri.TryCreate(source.MetaInformation.ServerRemoteManagementUrl, UriKind.Absolute,
                            out sourceRemoteManagementUrl))
                        {
                            remoteManagementHost = sourceRemoteManagementUrl.Host;
                        }
                        else
                        {
                            remoteManagementHost = string.Empty;
                        }
                        host = destinationHost.Replace(VariableManager.RemoteManagementServerHostVariable, remoteManagementHost);
                    }
                }

                if (destination.ConnectionType == ConnectionType.WebBrowser)
                {
                    destination.HostFull = host;
                }
                else
                {
                    destination.Host = host;
                }
            }

            // When the destination is set to take its credentials from its template, none of the
            // credential fields or the private key below are touched.
            if (destination.Template.UseCredentialsFromTemplate == false)
            {
                // If any one credential part is requested, the credential-link fields are copied
                // as a group so the destination resolves credentials the same way as the source.
                if ((applyUsername | applyDomain | applyPassword))
                {
                    destination.CredentialConnectionID = source.CredentialConnectionID;
                    destination.CredentialDynamicValue = source.CredentialDynamicValue;
                    destination.PersonalConnectionID = source.PersonalConnectionID;
                    destination.CredentialPrivateVaultSearchString = source.CredentialPrivateVaultSearchString;
                }

                if (applyUsername)
                {
                    destination.HostUserName = source.HostUserName;

                }
                if (applyDomain)
                {
                    destination.HostDomain = source.HostDomain;
                }
                if (applyPassword)
                {
                    destination.HostPassword = source.HostPassword;
                }

                // The private key is carried over only between the terminal services, FTP, PuTTY,
                // SCP and WebDAV families. For any other source type the key stays null and
                // nothing is copied. For any other destination type, a key taken from the source
                // is ignored.
                if (applyPassword)
                {
                    DataPrivateKey sourcePrivateKey = null;
                    switch (source.ConnectionType)
                    {
                        case ConnectionType.MicrosoftTerminalServices:
                        case ConnectionType.TerminalServicesLegacy:
                        case ConnectionType.HyperVTerminalServices:
                            sourcePrivateKey = source.Terminal.ToPrivateKey();
                            break;
                        case ConnectionType.Ftp:
                        case ConnectionType.FtpCore:
                            sourcePrivateKey = source.Ftp.ToPrivateKey();
                            break;
                        case ConnectionType.Putty:
                            sourcePrivateKey = source.Putty.ToPrivateKey();
                            break;
                        case ConnectionType.Scp:
                            sourcePrivateKey = source.Scp.ToPrivateKey();
                            break;
                        case ConnectionType.WebDav:
                            sourcePrivateKey = source.WebDav.ToPrivateKey();
                            break;
                    }
                    if (sourcePrivateKey != null)
                    {
                        switch (destination.ConnectionType)
                        {
                            case ConnectionType.MicrosoftTerminalServices:
                            case ConnectionType.TerminalServicesLegacy:
                            case ConnectionType.HyperVTerminalServices:
                                destination.Terminal.SetPrivateKey(sourcePrivateKey);
                                break;
                            case ConnectionType.Ftp: 
                            case ConnectionType.FtpCore:
                                destination.Ftp.SetPrivateKey(sourcePrivateKey);
                                break;
                            case ConnectionType.Putty:
                                destination.Putty.SetPrivateKey(sourcePrivateKey);
                                break;
                            case ConnectionType.Scp:
                                destination.Scp.SetPrivateKey(sourcePrivateKey);
                                break;
                            case ConnectionType.WebDav:
                                destination.WebDav.SetPrivateKey(sourcePrivateKey);
                                break;
                        }

                    }
                }
            }

            if (applyDescription)
            {
                destination.Description = source.Description;
                destination.DescriptionRtf = source.DescriptionRtf;
                destination.DescriptionUrl = source.DescriptionUrl;
            }

            if (applyGroup)
            {
                destination.Group = source.Group;
            }

            if (applyVPN)
            {
                destination.VPN = source.VPN.Clone();
            }

            // Without full meta information, the password history is still carried over so the
            // destination keeps the source's record of previous passwords.
            if (applyInformation)
            {
                destination.MetaInformation = source.MetaInformation.Clone();
            }
            else
            {
                var safePasswordHistories = source.MetaInformation.ClonePasswordHistoryList();
                if (safePasswordHistories != null)
                {
                    destination.MetaInformation.PasswordHistory = safePasswordHistories.ToArray();
                }
                destination.MetaInformation.SafePasswordHistory = source.MetaInformation.SafePasswordHistory;
            }

            if (applyCustomImage)
            {
                destination.Image = source.Image;
                destination.ImageName = source.ImageName;
                destination.ImageMD5 = source.ImageMD5;
            }

            // The ID is copied last, so the destination ends up with the source's identity
            // whatever the other flags say.
            destination.ID = source.ID;
        }

        /// <summary>
        /// Overload without a sub-template. reset defaults to false, so the loaded template keeps
        /// its TemplateName and ID.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, bool allowNull,
            string currentGroup, bool reset = false)
        {
            return CreateDefaultTypeTemplate(defaultTemplateTypeId, null, allowNull, currentGroup, reset);
        }

        /// <summary>
        /// With reset set, the template's name is cleared and its ID reset so it can stand as a new
        /// entry. A null template is returned unchanged.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, string templateSubModeID,
            bool allowNull,
            string currentGroup, bool reset = false)
        {
            Connection template = DoCreateDefaultTypeTemplate(defaultTemplateTypeId, templateSubModeID, allowNull,
                currentGroup);

            if (reset && template != null)
            {
                template.TemplateName = string.Empty;
                Connection.ResetID(template);
            }

            return template;
        }

        /// <summary>
        /// Each typed overload turns its enum and sub-type into a type ID through the matching type
        /// manager and always passes reset as true.
        /// </summary>
        public static Connection CreateDefaultTypeTemplate(ConnectionType connectionType, string connectionSubType,
            bool allowNull, string currentGroup)
        {
            return CreateDefaultTypeTemplate(ConnectionTypeManager.GetTypeID(connectionType, connectionSubType), allowNull,
                                            currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(GroupConnectionType connectionType, string connectionSubType,
            bool allowNull, string currentGroup)
        {
            return CreateDefaultTypeTemplate(GroupConnectionTypeManager.GetTypeID(connectionType, connectionSubType),
                                             allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType,
            string connectionSubType, bool allowNull, string currentGroup)
        {
            return CreateDefaultTypeTemplate(DataEntryConnectionTypeManager.GetTypeID(connectionType, connectionSubType),
                                             allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(CredentialResolverConnectionType connectionType,
            string connectionSubType,
            bool allowNull, string currentGroup)
        {
            return CreateDefaultTypeTemplate(CredentialTypeManager.GetTypeID(connectionType, connectionSubType),
                                             allowNull, currentGroup, true);
        }

        public static Connection CreateDefaultTypeTemplate(DocumentConnectionType connectionType,
            string connectionSubType, bool allowNull, string currentGroup)
        {
            return CreateDefaultTypeTemplate(DocumentTypeManager.GetTypeID(connectionType, connectionSubType), allowNull,
                                             currentGroup, true);
        }

        /// <summary>
        /// Missing templates return null when allowEmpty is true, and an Empty-type connection when
        /// it is false. A found template is copied, so the stored template is never the returned
        /// object, and the copy gets new IDs via InitializeTemplateInstance.
        /// </summary>
        public static Connection CreateFromTemplate(string id, bool allowEmpty = true)
        {
            Connection template = FindTemplate(id);

            if (template == null)
            {
                if (!allowEmpty)
                {
                    return ConnectionManager.CreateConnectionInstance(ConnectionType.Empty, true);
                }
                return null;
            }

            Connection connection = template.Copy();
            InitializeTemplateInstance(connection);
            return connection;
        }


        /// <summary>
        /// A name that parses as a GUID is treated as an ID and searched local first. Otherwise
        /// shared templates are searched by name before local ones.
        /// </summary>
        public static Connection FindTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (StringUtils.IsGuid(name))
            {
                return FindTemplate(name);
            }

            return FindSharedTemplateByName(name) ?? FindLocalTemplateByName(name);
        }

        public static Connection FindLocalTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Names compare case-insensitively by upper-casing both sides. Templates with a null
            // name are compared as empty, and the first match in list order wins.
            return LocalTemplates.FirstOrDefault(t => StringUtils.NullToEmpty(t.TemplateName).ToUpper() == name.ToUpper());
        }

        public static Connection FindSharedTemplateByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return SharedTemplates.FirstOrDefault(t => StringUtils.NullToEmpty(t.TemplateName).ToUpper() == name.ToUpper());
        }

        /// <summary>
        /// Yields the user's personal default credential entry. There are three fallbacks: policy
        /// disables the feature, the file is missing, or the file holds no entries. With allowNull
        /// each of them yields null. Otherwise each builds the same placeholder Credential
        /// connection with the default name and an administrator role override.
        /// </summary>
        public static Connection CreateMyPersonalCredentials(bool allowNull = false)
        {
            if (PolicyManager.Policy.DisableMyPersonalCredentials)
            {
                if (allowNull)
                {
                    return null;
                }

                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                connection.Security.RoleOverride = SecurityRoleOverride.OverrideAsAdministrator;
                connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return connection;
            }


            // When allowNull is set and the file is missing, the user is sent straight into the
            // editor. That editor calls back into this method with allowNull false, so it gets a
            // placeholder instead of looping. Both File.Exists calls run because & does not
            // short-circuit.
            string fileName = GetMyPersonalCredentialsFileName();

            if (!File.Exists(fileName) & allowNull)
            {
                EditMyPersonalCredentials();
            }

            // Checked again because the editor may have created the file or may have been
            // cancelled.
            if (!File.Exists(fileName))
            {
                if (allowNull)
                {
                    return null;
                }

                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                connection.Security.RoleOverride = SecurityRoleOverride.OverrideAsAdministrator;
                connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return connection;
            }

            // The file text is Base64. If decryption with the master key fails or yields an empty
            // string, the raw file text is passed to the deserializer as is.
            string connections = File.ReadAllText(fileName);
            byte[] bytes = Daldevel.Cryptography.Utils.DecodeFromBase64(connections);
            try
            {
                string decrypt = Managed.DecryptWithKeyAsUtf8String(bytes, AdvancedEncryptionManager.Masterkey);

                if (!string.IsNullOrEmpty(decrypt))
                {
                    connections = decrypt;
                }
            }
            catch (DaldevelCryptoException ex)
            {
                LogManager.LogDebug(ex);
            }


            // Only the first deserialized connection is used. Its name and role override are set
            // on every load, so stored values for these two fields do not survive.
            Connection[] template =
                SerializationManager.LoadObjectFromString(connections, typeof(Connection[])) as Connection[];

            if (template == null || template.Length == 0)
            {
                if (allowNull)
                {
                    return null;
                }

                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                connection.Security.RoleOverride = SecurityRoleOverride.OverrideAsAdministrator;
                connection.Name = BusinessResources.CredentialSourceMode_MyDefault;
                return connection;
            }

            template[0].Name = BusinessResources.CredentialSourceMode_MyDefault;
            template[0].Security.RoleOverride = SecurityRoleOverride.OverrideAsAdministrator;

            return template[0];
        }

        /// <summary>
        /// Mirrors CreateMyPersonalCredentials for the private-key file, using the same disabling
        /// policy flag. It never opens an editor when the file is missing, and it uses the
        /// private-key default name.
        /// </summary>
        public static Connection CreateMyPersonalPrivateKey(bool allowNull = false)
        {
            if (PolicyManager.Policy.DisableMyPersonalCredentials)
            {
                return allowNull ? null : CreateDefaultMyPersonalPrivateKey();
            }


            string fileName = GetMyPersonalPrivateKeyFileName();

            if (!File.Exists(fileName))
            {
                return allowNull ? null : CreateDefaultMyPersonalPrivateKey();
            }

            string connections = File.ReadAllText(fileName);
            byte[] xmlData = Daldevel.Cryptography.Utils.DecodeFromBase64(connections);
            // Decryption is attempted only when the decoded bytes carry a ciphertext header.
            // Otherwise the file text is deserialized unchanged.
            if (Daldevel.Cryptography.Utils.ValidateHeader(xmlData, DataType.Ciphertext))
            {
                string decrypt = Managed.DecryptWithKeyAsUtf8String(xmlData, AdvancedEncryptionManager.Masterkey);

                if (!string.IsNullOrEmpty(decrypt))
                    connections = decrypt;
            }

            Connection[] template =
                SerializationManager.LoadObjectFromString(connections, typeof(Connection[])) as Connection[];


            if (template == null)
            {
                return allowNull ? null : CreateDefaultMyPersonalPrivateKey();
            }

            if (template.Length == 0)
            {
                return allowNull ? null : CreateDefaultMyPersonalPrivateKey();
            }

            template[0].Name =
                BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
            template[0].Security.RoleOverride = SecurityRoleOverride.OverrideAsAdministrator;
            return template[0];
        }

        /// <summary>
        /// Loads or builds the default template for the type and sub-type with allowNull false,
        /// edits a clone of it, and writes the clone back to that type's template file only when
        /// the editor reports an edit. A null result or an unedited close returns false.
        /// </summary>
        public static bool EditDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId)
        {

            Connection template = CreateDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId, false, string.Empty);
            template = template.Clone(false, true);

            ConnectionEditorParameters parameters = new ConnectionEditorParameters();
            parameters.Connection = template;
            parameters.IsNew = false;
            parameters.ShowSidebar = true;
            parameters.ConnectionEditMode = ConnectionEditMode.Top;

            ConnectionEditorResult result = UIService.ShowConnectionEditor(parameters) as ConnectionEditorResult;

            if (result == null)
            {
                return false;
            }

            if (result.Edited)
            {
                // Writes to the same file name DoCreateDefaultTypeTemplate reads, so later
                // creations of this type start from the edited values.
                SaveDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId, template);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lets the user edit the personal credential entry in a dedicated editor mode where the
        /// type can change. When the entry has no credential type and no user name yet, a type must
        /// be chosen first, and cancelling that choice returns false before the editor opens. Only
        /// an edited result is saved.
        /// </summary>
        public static bool EditMyPersonalCredentials()
        {
            Connection template = CreateMyPersonalCredentials();
            if (template.Credentials.CredentialType == CredentialResolverConnectionType.None &&
                string.IsNullOrEmpty(template.Credentials.UserName))
            {
                ICredentialTypeResult selectTypeResult = UIService.SelectCredentialType();

                if (selectTypeResult.Canceled)
                {
                    return false;
                }
                template.Credentials.CredentialType = selectTypeResult.CredentialType;
                template.Credentials.ConnectionSubType = selectTypeResult.ConnectionSubType;
            }

            ConnectionEditorParameters parameters = new ConnectionEditorParameters();
            parameters.Connection = template;
            parameters.IsNew = false;
            parameters.ShowSidebar = true;
            parameters.ConnectionEditMode = ConnectionEditMode.Top;
            parameters.ShowGeneralTab = false;
            parameters.CanChangeType = true;
            parameters.IsMyDefaultCredentialsMode = true;

            ConnectionEditorResult result = UIService.ShowConnectionEditor(parameters) as ConnectionEditorResult;

            if (result == null)
            {
                return false;
            }

            if (result.Edited)
            {
                SaveMyPersonalCredentialTypeTemplate(template);
                return true;
            }
            return false;
        }

        public static bool EditMyPersonalPrivateKey()
        {
            Connection template = CreateMyPersonalPrivateKey();

            // The type is forced to private key before editing, and the editor is opened with type
            // changes disabled so it stays that way.
            template.Credentials.CredentialType = CredentialResolverConnectionType.PrivateKey;

            ConnectionEditorParameters parameters = new ConnectionEditorParameters();
            parameters.Connection = template;
            parameters.IsNew = false;
            parameters.ShowSidebar = true;
            parameters.ConnectionEditMode = ConnectionEditMode.Top;
            parameters.ShowGeneralTab = false;
            parameters.CanChangeType = false;
            parameters.IsMyDefaultPrivateKeyMode = true;

            ConnectionEditorResult result = UIService.ShowConnectionEditor(parameters) as ConnectionEditorResult;

            if (result == null)
            {
                return false;
            }

            if (result.Edited)
            {
                SaveMyPersonalPrivateKeyTypeTemplate(template);
                return true;
            }
            return false;
        }


        /// <summary>
        /// IDs are compared as upper-cased strings, so GUID text in any case matches.
        /// </summary>
        public static Connection FindLocalTemplate(string id)
        {
            return LocalTemplates.FirstOrDefault(t => t.ID.ToString().ToUpper() == id.ToUpper());
        }

        public static Connection FindSharedTemplate(string id)
        {
            return SharedTemplates.FirstOrDefault(t => t.ID.ToString().ToUpper() == id.ToUpper());
        }

        /// <summary>
        /// Local templates take precedence when an ID exists in both stores.
        /// </summary>
        public static Connection FindTemplate(string id)
        {
            return FindLocalTemplate(id) ?? FindSharedTemplate(id);
        }

        /// <summary>
        /// Falls back from the template name to the connection name and then to the generic
        /// default-template label. Only null yields an empty string.
        /// </summary>
        public static string GetTemplateName(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            string text = connection.TemplateName;

            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (!string.IsNullOrEmpty(connection.Name))
            {
                return connection.Name;
            }

            return UIResources.lblDefaultTemplate;
        }

        /// <summary>
        /// Only checks whether a saved file exists; the file is not loaded or validated.
        /// </summary>
        public static bool HasDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId)
        {
            string fileName = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId);

            return File.Exists(fileName);
        }

        /// <summary>
        /// Turns a template copy into a standalone instance. SetTemplateSourceID records the
        /// template's IDs as source IDs and resets the IDs of the connection and its direct
        /// children. A security group stored by name is resolved to an ID and the name cleared. The
        /// top-level ID is then replaced with a new GUID.
        /// </summary>
        public static void InitializeTemplateInstance(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            SetTemplateSourceID(connection, true);

            // The group lookup runs only while TemplateSecurityGroup still holds a name. Clearing
            // it afterwards keeps a second initialization from resolving it again.
            if (!string.IsNullOrEmpty(connection.TemplateSecurityGroup))
            {
                connection.SecurityGroup = SecurityManager.GetSecurityGroupIDByName(connection.TemplateSecurityGroup);
                connection.TemplateSecurityGroup = string.Empty;
            }


            connection.SharedTemplate = false;
            connection.ID = Guid.NewGuid();
        }

        /// <summary>
        /// Re-encrypts the personal credential and private-key files from the old master key to the
        /// new one. Both files are read before either is written. A null old key treats the
        /// contents as plain text, and a null new key writes the decrypted text.
        /// </summary>
        public static void RekeyMyPersonnalFiles(byte[] oldMasterKey, byte[] newMasterKey)
        {
            string cred = null;
            string keys = null;
            string credDecrypted = null;
            string keysDecrypted = null;

            if (File.Exists(GetMyPersonalCredentialsFileName()))
            {
                cred = File.ReadAllText(GetMyPersonalCredentialsFileName());
            }

            if (File.Exists(GetMyPersonalPrivateKeyFileName()))
            {
                keys = File.ReadAllText(GetMyPersonalPrivateKeyFileName());
            }


            // On a decryption failure the exception is only logged, and the text read from disk is
            // kept as the value to re-encrypt or write.
            if (oldMasterKey != null)
            {
                if (!string.IsNullOrEmpty(cred))
                {
                    credDecrypted = cred;
                    try
                    {
                        credDecrypted = Managed.DecryptWithKeyAsUtf8String(cred, oldMasterKey);
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                if (!string.IsNullOrEmpty(keys))
                {
                    keysDecrypted = keys;
                    try
                    {
                        keysDecrypted = Managed.DecryptWithKeyAsUtf8String(keys, oldMasterKey);
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
            }
            else
            {
                credDecrypted = cred;
                keysDecrypted = keys;
            }


            // An encryption failure is likewise only logged, and the decrypted text stays as the
            // value that gets written.
            if (newMasterKey != null)
            {
                if (!string.IsNullOrEmpty(credDecrypted))
                {
                    try
                    {
                        credDecrypted = Managed.EncryptWithKeyAsBase64String(credDecrypted, newMasterKey);
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }

                if (!string.IsNullOrEmpty(keysDecrypted))
                {
                    try
                    {
                        keysDecrypted = Managed.EncryptWithKeyAsBase64String(keysDecrypted, newMasterKey);
                    }
                    catch (DaldevelCryptoException ex)
                    {
                        LogManager.LogDebug(ex);
                    }
                }
            }

            // Only files that existed at the start are written back; a missing file is never
            // created here.
            if (cred != null)
            {
                File.WriteAllText(GetMyPersonalCredentialsFileName(), credDecrypted);
            }

            if (keys != null)
            {
                File.WriteAllText(GetMyPersonalPrivateKeyFileName(), keysDecrypted);
            }
        }

        /// <summary>
        /// The options are saved even when the connection was not in the list.
        /// </summary>
        public static void RemoveLocalTemplate(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            OptionManager.Options.Templates.Remove(connection);
            OptionManager.SaveOptions();
        }

        /// <summary>
        /// Takes the clone before the removals so the data source delete works on an object
        /// unaffected by them. The entry leaves the in-memory list, the offline store and every
        /// data source destination.
        /// </summary>
        public static void RemoveSharedTemplate(Connection connection)
        {
            if (connection == null)
            {
                return;
            }

            Connection copy = connection.Clone(true, false);
            SharedTemplates.Remove(connection);
            OfflineManager.RemoveConnection(ConnectionManager.DataSource, connection);
            ConnectionManager.DeleteConnection(ConnectionManager.DataSource, copy,
                ConnectionDataSourceDestination.All);
        }

        /// <summary>
        /// Deletes only the file for the type without a sub-template. Files saved for sub-templates
        /// of the same type are left in place.
        /// </summary>
        public static void ResetDefaultTypeTemplate(string defaultTemplateTypeId)
        {
            string fileName = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, null);

            if (!File.Exists(fileName))
            {
                return;
            }

            File.Delete(fileName);
        }

        /// <summary>
        /// CreateMyPersonalCredentials is called with allowNull false, so a connection is always
        /// available. The resolver runs with that same connection as both arguments.
        /// </summary>
        public static CredentialMyPersonalCredentialResolver ResolveMyDefaultCredentials()
        {
            Connection connection = CreateMyPersonalCredentials();
            CredentialMyPersonalCredentialResolver resolver =
                new CredentialMyPersonalCredentialResolver(connection.Credentials);
            resolver.Execute(connection, connection);
            return resolver;
        }

        public static Connection SelectTemplate()
        {
            return SelectTemplate(false, null);
        }

        /// <summary>
        /// Unknown IDs are skipped. When none of the IDs match, the dialog is still shown with an
        /// empty template array rather than the full list.
        /// </summary>
        public static Connection SelectTemplate(Guid[] templatesID)
        {
            if (templatesID == null || templatesID.Length == 0)
            {
                return SelectTemplate(false, null);
            }

            SortableBindingList<Connection> templates = new SortableBindingList<Connection>();
            foreach (Guid id in templatesID)
            {
                Connection template = TemplateManager.FindTemplate(id.ToString());
                if (template != null)
                {
                    templates.Add(template);
                }
            }

            // Same ordinal name order as the Templates property.
            templates.Sort(
                new Comparison<Connection>(
                    (aConnection1, aConnection2) =>
                        string.Compare(StringUtils.NullToEmpty(aConnection1.TemplateName),
                            aConnection2.TemplateName, StringComparison.Ordinal)));
            return SelectTemplate(false, templates.ToArray(), false);
        }

        /// <summary>
        /// Cancel returns null. OK returns a copy of the chosen template stamped with its source ID
        /// and carrying the dialog's use-credentials-from-template choice. Any other dialog result
        /// returns a new Empty connection.
        /// </summary>
        public static Connection SelectTemplate(bool keepId, Connection[] templates, bool isOpenWithParameters = false)
        {
            ISelectTemplateResult result = UIService.ShowSelectTemplate(templates, true, false, isOpenWithParameters);

            switch (result.Result)
            {
                case DialogResult.Cancel:
                    return null;
                case DialogResult.OK:
                    Connection connection = FindTemplate(result.TemplateId)?.Copy();
                    if (connection == null)
                    {
                        return null;
                    }

                    // With keepId true, the copy keeps the template's IDs. Otherwise they are
                    // reset, so the copy can be saved alongside the template.
                    SetTemplateSourceID(connection, !keepId);
                    connection.Template.UseCredentialsFromTemplate = result.UseCredentialsFromTemplate;

                    return connection;

                default:
                    return ConnectionManager.CreateConnectionInstance(ConnectionType.Empty, true);
            }
        }

        /// <summary>
        /// Opens the dialog in multi-select mode; only OK returns the selected IDs, and every other
        /// result returns null.
        /// </summary>
        public static Guid[] SelectTemplatesID()
        {
            ISelectTemplateResult result = UIService.ShowSelectTemplate(null, false, true);

            if (result.Result == DialogResult.OK)
            {
                return result.TemplateIds;
            }

            return null;
        }

        /// <summary>
        /// The source ID is recorded before any reset, so it always holds the template's own ID.
        /// Only the connection and its direct children are processed; grandchildren keep their IDs.
        /// </summary>
        public static void SetTemplateSourceID(Connection connection, bool resetID)
        {
            connection.TemplateSourceID = connection.ID.ToString();

            if (resetID)
            {
                Connection.ResetID(connection);
            }

            foreach (Connection child in connection.Children)
            {
                child.TemplateSourceID = child.ID.ToString();
                if (resetID)
                {
                    Connection.ResetID(child);
                }
            }
        }

        /// <summary>
        /// Shows an error and returns false when text is empty or its length breaks the property's
        /// rules; otherwise returns true. Each message uses the localized property name in lower
        /// case.
        /// </summary>
        public static bool VerifyMandatoryProperty(MandatoryPropertyEntity mandatoryProperty, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                UIService.ShowErrorMessage(string.Format(MsgResources.TheXIsMandatory,
                    LocalizationManager
                        .GetEnumText(mandatoryProperty
                            .Property).ToLower()));
                return false;
            }

            // For example, with a minimum of 8 and a maximum of 8, the exact case reports 8, taken
            // from MinimumLength. Any result not listed here, including a length within range,
            // counts as valid.
            switch (mandatoryProperty.VerifyLength(text.Length))
            {
                case MandatoryPropertyLengthResult.Minimum:
                    UIService.ShowErrorMessage(string.Format(MsgResources.TheXMustHaveAtLeastYCharacters,
                        LocalizationManager
                            .GetEnumText(
                                mandatoryProperty.Property).ToLower(), mandatoryProperty.MinimumLength));
                    return false;
                case MandatoryPropertyLengthResult.Maximum:
                    UIService.ShowErrorMessage(string.Format(MsgResources.TheXMustHaveNoMoreThanYCharacters,
                        LocalizationManager
                            .GetEnumText(
                                mandatoryProperty.Property).ToLower(), mandatoryProperty.MaximumLength));
                    return false;
                case MandatoryPropertyLengthResult.MinimumAndMaximum:
                    UIService.ShowErrorMessage(string.Format(MsgResources.TheXMustHaveBetweenYAndZCharacters,
                        LocalizationManager
                            .GetEnumText(
                                mandatoryProperty.Property).ToLower(), mandatoryProperty.MinimumLength,
                        mandatoryProperty.MaximumLength));
                    return false;
                case MandatoryPropertyLengthResult.Exact:
                    UIService.ShowErrorMessage(string.Format(MsgResources.TheXMustHaveYCharacters,
                        LocalizationManager
                            .GetEnumText(
                                mandatoryProperty.Property).ToLower(), mandatoryProperty.MinimumLength));
                    return false;
                default:
                    return true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets the group only when the template has none, so a group stored in the template wins
        /// over the current one. A null template or empty group returns the template as is.
        /// </summary>
        private static Connection ApplyCurrentGroup(Connection template, string currentGroup)
        {
            if (template == null || string.IsNullOrEmpty(currentGroup))
            {
                return template;
            }

            if (string.IsNullOrEmpty(template.Group))
            {
                template.Group = currentGroup;
            }

            return template;
        }

        /// <summary>
        /// A saved file for the type and sub-type takes priority and is returned even when
        /// allowNull is set. Without a file, allowNull gives null. Otherwise the type ID is matched
        /// against the descriptor families in a fixed order: connection, credential, data entry,
        /// contact, document, group, sync, then session tool. The first match builds a new
        /// connection, and if none match an Empty connection is returned.
        /// </summary>
        private static Connection DoCreateDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId,
            bool allowNull, string currentGroup)
        {
            string fileName = GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId);

            if (File.Exists(fileName))
            {
                // A file that exists but deserializes to nothing yields null even when allowNull
                // is false. Only the first stored connection is used.
                Connection[] template = SerializationManager.LoadObjectFromFile(fileName, typeof(Connection[])) as Connection[];

                if (template == null)
                {
                    return null;
                }

                if (template.Length == 0)
                {
                    return null;
                }

                return ApplyCurrentGroup(template[0], currentGroup);
            }

            if (allowNull)
            {
                return null;
            }

            ConnectionTypeDescriptor connectionTypeDescriptor =
                FindConnectionTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (connectionTypeDescriptor != null)
            {
                Connection connection =
                    ConnectionManager.CreateConnectionInstance(connectionTypeDescriptor.ConnectionType, false);
                connection.ConnectionSubType = connectionTypeDescriptor.SubType;
                // Only the connection-type family applies sub-template settings; the other
                // families ignore subTemplateId when building a new connection.
                connectionTypeDescriptor.ApplySubTemplate(connection, subTemplateId);
                return ApplyCurrentGroup(connection, currentGroup);
            }

            CredentialResolverConnectionTypeDescriptor credentialResolverConnectionTypeDescriptor =
                FindCredentialResolverConnectionTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (credentialResolverConnectionTypeDescriptor != null)
            {
                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
                connection.Credentials.CredentialType = credentialResolverConnectionTypeDescriptor.ConnectionType;
                connection.Credentials.ConnectionSubType = credentialResolverConnectionTypeDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            DataEntryConnectionTypeDescriptor dataEntryConnectionTypeDescriptor =
                FindDataEntryTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (dataEntryConnectionTypeDescriptor != null)
            {
                Connection connection =
                    ConnectionManager.CreateConnectionInstance(ConnectionType.ConnectionDataEntry, false);
                connection.DataEntry.ConnectionTypes.Add(new DataEntryConnectionTypeInfo(dataEntryConnectionTypeDescriptor.ConnectionType, dataEntryConnectionTypeDescriptor.SubType));
                return ApplyCurrentGroup(connection, currentGroup);
            }


            ContactTypeDescriptor contactTypeDescriptor =
                FindContactTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (contactTypeDescriptor != null)
            {
                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Contact, false);
                connection.MetaInformation.ContactType = contactTypeDescriptor.ConnectionType;
                connection.MetaInformation.ConnectionSubType = contactTypeDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            DocumentTypeDescriptor documentTypeDescriptor =
                FindDocumentTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (documentTypeDescriptor != null)
            {
                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Document, false);
                connection.Document.DocumentType = documentTypeDescriptor.ConnectionType;
                connection.Document.ConnectionSubType = documentTypeDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }


            GroupConnectionTypeDescriptor groupConnectionTypeDescriptor =
                FindGroupTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (groupConnectionTypeDescriptor != null)
            {
                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Group, false);
                connection.GroupDetails.GroupType = groupConnectionTypeDescriptor.ConnectionType;
                connection.GroupDetails.ConnectionSubType = groupConnectionTypeDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            SyncTypeDescriptor syncTypeDescriptor = FindSyncTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);
            
            if (syncTypeDescriptor != null)
            {
                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Sync, false);
                connection.Sync.SyncType = syncTypeDescriptor.ConnectionType;
                connection.Sync.ConnectionSubType = syncTypeDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            SessionToolConnectionTypeDescriptor sessionToolConnectionTypeDescriptor = FindSessionToolTypeDescriptorFromDefaultTypeTemplateID(defaultTemplateTypeId);

            if (sessionToolConnectionTypeDescriptor != null)
            {
                Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.SessionTool, false);
                connection.Tools.ConnectionType = sessionToolConnectionTypeDescriptor.ConnectionType;
                connection.Tools.ConnectionSubType = sessionToolConnectionTypeDescriptor.SubType;
                return ApplyCurrentGroup(connection, currentGroup);
            }

            return ApplyCurrentGroup(ConnectionManager.CreateConnectionInstance(ConnectionType.Empty, false), currentGroup);
        }




        /// <summary>
        /// Each descriptor finder scans its manager's list in order and returns the first entry
        /// whose TypeID equals the given ID exactly, case included, or null.
        /// </summary>
        private static ConnectionTypeDescriptor FindConnectionTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (ConnectionTypeDescriptor descriptor in ConnectionTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static ContactTypeDescriptor FindContactTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (ContactTypeDescriptor descriptor in ContactTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static CredentialResolverConnectionTypeDescriptor
            FindCredentialResolverConnectionTypeDescriptorFromDefaultTypeTemplateID(string defaultTemplateTypeId)
        {
            foreach (CredentialResolverConnectionTypeDescriptor descriptor in CredentialTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static DataEntryConnectionTypeDescriptor FindDataEntryTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (DataEntryConnectionTypeDescriptor descriptor in DataEntryConnectionTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static DocumentTypeDescriptor FindDocumentTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (DocumentTypeDescriptor descriptor in DocumentTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static GroupConnectionTypeDescriptor FindGroupTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (GroupConnectionTypeDescriptor descriptor in GroupConnectionTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static SessionToolConnectionTypeDescriptor FindSessionToolTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (SessionToolConnectionTypeDescriptor descriptor in SessionToolTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        private static SyncTypeDescriptor FindSyncTypeDescriptorFromDefaultTypeTemplateID(
            string defaultTemplateTypeId)
        {
            foreach (SyncTypeDescriptor descriptor in SyncTypeManager.Descriptors)
            {
                if (descriptor.TypeID == defaultTemplateTypeId)
                {
                    return descriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// The sub-template ID is joined with an underscore. For type "ABC" and sub-template "X"
        /// the file is "ABC_X.rdt"; with a null or empty sub-template it is "ABC.rdt".
        /// </summary>
        private static string GetDefaultTypeTemplateFileName(string defaultTemplateTypeId, string subTemplateId)
        {
            if (!string.IsNullOrEmpty(subTemplateId))
            {
                subTemplateId = "_" + subTemplateId;
            }

            return Path.Combine(FileManager.DefaultTypeTemplateDirectory, defaultTemplateTypeId + subTemplateId + ".rdt");
        }

        /// <summary>
        /// Both personal files sit in the local application directory under fixed names, one file
        /// per user profile.
        /// </summary>
        private static string GetMyPersonalCredentialsFileName()
        {
            return Path.Combine(FileManager.LocalApplicationDirectory, "Credentials.rdt");
        }

        private static string GetMyPersonalPrivateKeyFileName()
        {
            return Path.Combine(FileManager.LocalApplicationDirectory, "PrivateKey.rdt");
        }

        private static void SaveDefaultTypeTemplate(string defaultTemplateTypeId, Connection connection)
        {
            SaveDefaultTypeTemplate(defaultTemplateTypeId, null, connection);
        }

        /// <summary>
        /// The connection is wrapped in a one-element array because the loader reads a Connection
        /// array and takes its first entry.
        /// </summary>
        private static void SaveDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, Connection connection)
        {
            Connection[] connections = new Connection[] { connection };
            ImportExportManager.ExportToRDMFile(GetDefaultTypeTemplateFileName(defaultTemplateTypeId, subTemplateId), connections, true, true);
        }

        /// <summary>
        /// Same placeholder shape as the credential fallback in CreateMyPersonalCredentials, but
        /// with the private-key default name.
        /// </summary>
        private static Connection CreateDefaultMyPersonalPrivateKey()
        {
            Connection connection = ConnectionManager.CreateConnectionInstance(ConnectionType.Credential, false);
            connection.Name =
                BusinessResources.CreateMyDefaultPrivateKey_MyDefaultPrivateKey;
            connection.Security.RoleOverride = SecurityRoleOverride.OverrideAsAdministrator;
            return connection;
        }

        /// <summary>
        /// A password is passed to the export only when a master key is loaded and application
        /// password encryption is enabled; otherwise it stays null. The password is the master
        /// key's Base64 text wrapped in a SecureString.
        /// </summary>
        private static void SaveMyPersonalCredentialTypeTemplate(Connection connection)
        {
            Connection[] connections = new Connection[] { connection };
            SecureString password = null;
            if (AdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                password = Daldevel.Cryptography.Utils.EncodeToBase64String(AdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            ImportExportManager.ExportToRDMFile(GetMyPersonalCredentialsFileName(), connections, true, true, false, password);
        }

        private static void SaveMyPersonalPrivateKeyTypeTemplate(Connection connection)
        {
            Connection[] connections = new Connection[] { connection };
            SecureString password = null;
            if (AdvancedEncryptionManager.Masterkey != null && OptionManager.Options.ApplicationPasswordEncrypt)
            {
                password = Daldevel.Cryptography.Utils.EncodeToBase64String(AdvancedEncryptionManager.Masterkey).ToSecureString();
            }
            ImportExportManager.ExportToRDMFile(GetMyPersonalPrivateKeyFileName(), connections, true, true, false, password);
        }

        #endregion
    }
}
