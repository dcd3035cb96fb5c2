/*
 * Keeps a static registry of credential resolver descriptors and uses it to turn a connection's
 * credential reference into concrete user name, domain, password and private-key data. The static
 * constructor fills the list once. After that, Find matches entries by resolver type and
 * case-insensitive subtype, and GetResolver, BrowseDynamicValue, IsSupported and
 * SupportCredentialDynamicValue all go through Find. GetCredentialResolved maps a credential ID to
 * a resolver, sometimes after asking the user to pick from a list, and gathers the outcome into a
 * CredentialInfo. PrepareCredentials calls it, then writes the result into the fields for the
 * chosen destination and clears the matching link fields. GetProcessedCredentials and
 * GetInheritedCredentialConnection follow overrides and group inheritance to find which entry
 * supplies a connection's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class CredentialTypeManager
    {
        /// <summary>
        /// Shared by every lookup. It is filled only by Load from the static constructor, in the
        /// order added, so Find returns the first registered descriptor when two share a type and
        /// subtype.
        /// </summary>
        private static readonly List<CredentialResolverConnectionTypeDescriptor> descriptors;

        #region Constructors

        /// <summary>
        /// Runs once, before the first use of any member, so Descriptors and every Find call see
        /// the list after both loaders have added their entries.
        /// </summary>
        static CredentialTypeManager()
        {
            // The list must exist before Load runs, because both loaders add to it directly.
            descriptors = new List<CredentialResolverConnectionTypeDescriptor>();
            Load();
        }

        #endregion

        #region Properties

        /// <summary>
        /// ToArray makes a new array on each call, so callers can reorder or resize it without
        /// affecting the registry's list. The descriptor objects in it are the registered ones, not
        /// copies.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor[] Descriptors => descriptors.ToArray();

        #endregion

        #region Methods

        /// <summary>
        /// Links currentConnection to the chosen credential entry. For one fixed entry ID it copies
        /// that entry's host user name, domain and password inline and leaves the link empty. Only
        /// currentConnection is checked for null, so callers must always pass a credential.
        /// </summary>
        public static void ApplyCredentialEntry(Connection credential, Connection currentConnection)
        {
            if (currentConnection == null)
            {
                return;
            }

            // Runs before either branch, so both the inline-copy path and the link path start from
            // whatever state ClearCredential leaves.
            currentConnection.ClearCredential();

            // Only this exact ID takes the inline-copy path. Every other ID, including any other
            // fixed ID, is stored as a link.
            if (credential.ID == Guid.Parse("2904ECF2-D3B5-4912-95DC-93F091CA032D"))
            {
                // The link is emptied so the inline host values, not a referenced entry, supply
                // the credential later.
                currentConnection.CredentialConnectionID = string.Empty;
                currentConnection.HostUserName = credential.HostUserName;
                currentConnection.HostDomain = credential.HostDomain;
                currentConnection.HostPassword = credential.HostPassword;
                return;
            }

            // Guid.ToString() gives the lower-case hyphenated form. GetCredentialResolved
            // upper-cases the ID before matching its fixed cases, so this stored form still
            // matches them.
            currentConnection.CredentialConnectionID = credential.ID.ToString();
        }

        /// <summary>
        /// Returns null when the credential is null, is not a CredentialResolver connection, or has
        /// no registered descriptor. Otherwise the matching descriptor does the browsing with all
        /// four arguments unchanged.
        /// </summary>
        public static CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credential, string credentialDynamicValue, string credentialDynamicDescription)
        {
            var descriptor = Find(credential);
            if (descriptor == null)
            {
                return null;
            }

            // The descriptor receives both the requesting connection and the credential, so it can
            // consult either when offering dynamic values.
            return descriptor.BrowseDynamicValue(connection, credential, credentialDynamicValue, credentialDynamicDescription);
        }

        /// <summary>
        /// Only CredentialResolver connections have a credential type and subtype worth matching.
        /// Any other type, or null, gives null instead of a descriptor for an unrelated type.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor Find(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.CredentialResolver)
            {
                return null;
            }

            // Connection.Credentials is assumed non-null for CredentialResolver connections; its
            // type and subtype are passed through to the pair lookup.
            return Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
        }

        /// <summary>
        /// Linear scan in registration order. Subtypes compare after ToUpper, and null counts as
        /// empty. For example, a descriptor with SubType null matches a request for "" or null, and
        /// "abc" matches "ABC". Returns null when no descriptor matches.
        /// </summary>
        public static CredentialResolverConnectionTypeDescriptor Find(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            foreach (var descriptor in descriptors)
            {
                if (descriptor.ConnectionType == connectionType && StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
                {
                    return descriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// Only CredentialResolver connections produce a connection string. Null or any other type
        /// gives null.
        /// </summary>
        public static DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.CredentialResolver)
            {
                return null;
            }

            // The credentials object builds the DataConnectionString itself; this method only
            // guards the type.
            return connection.Credentials.ToConnectionString();
        }

        /// <summary>
        /// Resolves a credential reference for one destination into a CredentialInfo. Returns null
        /// when the connection or ID is empty, access is refused, or the referenced entry cannot be
        /// found. There are two phases. First, for the empty Guid or a personal link whose
        /// destination field is still unset, the user may pick an entry from a list, and that
        /// entry's ID replaces credentialConnectionID. Second, a switch on the ID picks a resolver,
        /// and its output overwrites the preliminary fields in info. Cancelling the list throws
        /// UserCancelConnectionException.
        /// </summary>
        public static CredentialInfo GetCredentialResolved(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Always, Connection inheritingConnection = null)
        {
            if (connection == null)
            {
                return null;
            }

            // An empty ID means no credential is linked, so there is nothing to resolve.
            if (string.IsNullOrEmpty(credentialConnectionID))
            {
                return null;
            }

            // Stays null unless the list prompt below returns a pick. The default case later reads
            // it for the "Custom" fallback.
            Connection linkedCredential = null;
            // The private-vault search ID is also treated as a personal link, so both go through
            // the same list prompt below.
            bool isPrivateVaultSearch = credentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
            
            var isPersonallink = credentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81" || isPrivateVaultSearch;
            // A personal link needs the prompt only while the personal connection ID for this
            // destination still equals the empty Guid string. VPN and data-entry destinations have
            // their own field; every other destination reads connection.PersonalConnectionID. For
            // example, a personal link on VPN whose VPN.PersonalConnectionID is already set skips
            // the prompt.
            switch (destination)
            {
                case CredentialRepositoryDestination.VPN: isPersonallink = isPersonallink && connection.VPN.PersonalConnectionID == Guid.Empty.ToString(); break;
                case CredentialRepositoryDestination.OpenConnectionDataEntry: isPersonallink = isPersonallink && connection.DataEntry.PersonalConnectionID == Guid.Empty.ToString(); break;
                default: isPersonallink = isPersonallink && connection.PersonalConnectionID == Guid.Empty.ToString(); break;
            }

            // The prompt block runs for an empty-Guid ID, except under ConnectionPolicies (the
            // destination PrepareCredentialsDomainOnly passes), or for an unset personal link.
            if ((credentialConnectionID == Guid.Empty.ToString() && destination != CredentialRepositoryDestination.ConnectionPolicies) || isPersonallink)
            {
                // Stays empty for a private-vault search. An empty group disables the group filter
                // for that list; for the other lists the group goes straight to
                // FindConnectionsInGroup.
                string groupName = string.Empty;
                if (!isPrivateVaultSearch)
                {
                    // Each destination keeps its own group filter. Destinations not listed here
                    // leave the group empty.
                    switch (destination)
                    {
                        // Connection and FallBackCredential share the connection's own group
                        // field.
                        case CredentialRepositoryDestination.Connection:
                        case CredentialRepositoryDestination.FallBackCredential:
                            groupName = connection.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.VPN:
                            groupName = connection.VPN.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.GatewayRDP:
                            groupName = connection.RDP.GatewayCredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.OpenConnectionDataEntry:
                            groupName = connection.DataEntry.CredentialConnectionGroup;
                            break;
                        case CredentialRepositoryDestination.ToolsExceptExternalApp:
                            groupName = connection.Tools.CredentialConnectionGroup;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Private-vault search. When a search string exists and the option is on, the
                    // user is asked whether to choose another credential, and any answer but Yes
                    // aborts by throwing. In Never mode no dialog appears and the link is cleared
                    // instead.
                    if (!string.IsNullOrEmpty(connection.CredentialPrivateVaultSearchString) && OptionService.Options.PromptForCredentialsOnEmptyPrivateVaultSearchResult)
                    {
                        if (credentialResolveMode != CredentialResolveMode.Never)
                        {
                            if (UIService.ShowYesNoQuestionMessage(string.Format(MsgResources.UnableToFindThePrivateVaultCredentialXDoYouWantToSelectAnotherCredential, connection.CredentialPrivateVaultSearchString)) != DialogResult.Yes)
                            {
                                throw new UserCancelConnectionException();
                            }
                        }
                        else
                        {
                            // Clearing here does not change the local credentialConnectionID, so
                            // the switch below still runs on the ID it was given.
                            connection.CredentialConnectionID = string.Empty;
                        }
                    }      
                }

                // The list is offered only when the mode is not Never, and only if one of these
                // holds: the data source allows repository entries in the private vault, neither
                // the connection nor (for a child) its parent is private, or the ID is the
                // personal-link ID. Otherwise the link on the connection is cleared and the ID
                // stays as passed.
                if (credentialResolveMode != CredentialResolveMode.Never && (DataSourceService.DataSourceSettings.AllowCredentialRepositoryInPrivateVault || (!connection.IsPrivate && (!connection.IsChild || !connection.Parent.IsPrivate)) || credentialConnectionID == "245A4245-48E7-4DF5-9C4C-11861D8E1F81"))
                {
                    // SelectCredentialsFromList throws when nothing is picked. Reaching the next
                    // check therefore means either a pick or no prompt at all.
                    linkedCredential = SelectCredentialsFromList(connection.NameExpanded, groupName, isPersonallink, isPrivateVaultSearch);
                }
                else
                {
                    connection.CredentialConnectionID = string.Empty;
                }

                if (linkedCredential != null)
                {
                    // The picked entry's ID replaces the placeholder. The switch below then treats
                    // it like any directly linked ID.
                    credentialConnectionID = linkedCredential.ID.ToString();
                }
            }

            if (string.IsNullOrEmpty(credentialConnectionID))
            {
                return null;
            }

            CredentialResolver resolver = null;
            // info starts empty. Some cases prefill names, and a non-null resolver later
            // overwrites them with its own values.
            CredentialInfo info = new CredentialInfo();
            string serializeConnection;
            // Matching uses the upper-cased ID, so lower-case Guid strings still hit the fixed
            // cases. Every other ID falls to default and is looked up as a stored entry.
            switch (credentialConnectionID.ToUpper())
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    //Need to resolver variable variable in username \password and domain without resolving the credential stack.
                    serializeConnection = SerializationManager.SaveObjectToString(connection.Credentials);
                    // Serializing to text, expanding variables and deserializing reaches every
                    // string field at once. The result replaces connection.Credentials on this
                    // connection object.
                    serializeConnection = VariableManager.ReplaceVariables(serializeConnection, connection, 0, true);
                    connection.Credentials = SerializationManager.LoadObjectFromString<CredentialsConnection>(serializeConnection, false);
                    // The expanded user name and domain are set first. The resolver result below
                    // overwrites them whenever ResolveCredentials returns a resolver.
                    info.UserName = connection.Credentials.UserName;
                    info.Domain = connection.Credentials.Domain;
                    info.AssociatedEmail = connection.MetaInformation.AssociatedEmail;
                    info.UPN = connection.MetaInformation.UPN;
                    // Always mode is passed whatever the caller asked for. The connection acts as
                    // both the credential entry and the owner.
                    resolver = ResolveCredentials(connection, connection, destination, CredentialResolveMode.Always, true);
                    break;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    // Each fixed ID below builds a dedicated resolver from this connection's own
                    // credentials and runs it with the connection as both entry and owner.
                    // Execute's return value is not checked here, and the resolver's properties
                    // are copied below either way.
                    resolver = new CredentialMyPersonalCredentialResolver(connection.Credentials);
                    resolver.CredentialResolveMode = credentialResolveMode;
                    resolver.Execute(connection, connection, destination);
                    break;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    var credentialResolveMode1 = credentialResolveMode;
                    // Both personal-link IDs, the plain one and the private-vault search, use the
                    // same resolver.
                    resolver = new CredentialPersonalCredentialResolver(connection.Credentials);
                    resolver.CredentialResolveMode = credentialResolveMode1;
                    resolver.Execute(connection, connection, destination);
                    break;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    // No resolve mode is set in this case, so the resolver keeps its own default.
                    resolver = new CredentialNoneResolver(connection.Credentials);
                    resolver.Execute(connection, connection, destination);
                    break;
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    // A None inherited mode is reported as Closest. This value is used only in the
                    // log message.
                    var inheritedMode = connection.CredentialInheritedMode == CredentialInheritedMode.None ? CredentialInheritedMode.Closest : connection.CredentialInheritedMode;
                    LogManager.LogConnectionInformation(connection, string.Format(BusinessResources.LogMessage_InheritsCredentialFromX, LocalizationService.GetEnumText(inheritedMode)), true);
                    // The caller's resolve mode is forwarded, so Never reaches the inherited
                    // resolver unchanged.
                    resolver = new CredentialInheritedResolver(connection.Credentials);
                    resolver.CredentialResolveMode = credentialResolveMode;
                    resolver.Execute(connection, connection, destination);
                    break;
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                    resolver = new CredentialParentResolver(connection.Credentials);
                    resolver.CredentialResolveMode = credentialResolveMode;
                    resolver.Execute(connection, connection, destination);
                    break;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    resolver = new CredentialPAMCredentialResolver(connection.Credentials);
                    resolver.CredentialResolveMode = credentialResolveMode;
                    resolver.Execute(connection, connection, destination);
                    break;
                default:
                    {
                        // Any other ID is treated as the ID of a stored entry and looked up
                        // through ConnectionService.
                        Connection connectionCredential = ConnectionService.FindConnection(credentialConnectionID);

                        if (connectionCredential == null)
                        {
                            // An ID that finds no stored entry can still come from the list pick
                            // when it is the "Custom" item; its values are copied directly and no
                            // resolver runs. Otherwise resolution fails with null.
                            if (linkedCredential != null && linkedCredential.Name == "Custom")
                            {
                                info.UserName = linkedCredential.Credentials.UserName;
                                info.Domain = linkedCredential.Credentials.Domain;
                                info.Password = linkedCredential.Credentials.Password;
                                info.AssociatedEmail = linkedCredential.MetaInformation.AssociatedEmail;
                                info.UPN = linkedCredential.MetaInformation.UPN;
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // Entries the current user may not execute are not resolved, and null
                            // is returned.
                            if (SecurityRoleManager.CanExecute(connectionCredential, false) != CanExecuteResult.Authorized)
                            {
                                string.Format(MsgResources.UnableToResolveCredentialXYouDoNotHaveTheRequiredRights, connectionCredential.NameFormatted, ImageResources.RibbonCredentialsLarge);
                                return null;
                            }

                            // Applies only to a private connection, or a child of a private
                            // parent, when the data source does not allow repository entries in
                            // the private vault. The referenced entry then has to pass the test
                            // below, or null is returned.
                            if (connection.IsPrivate || (connection.IsChild && connection.Parent.IsPrivate))
                            {
                                if (!DataSourceService.DataSourceSettings.AllowCredentialRepositoryInPrivateVault)
                                {
                                    if (!connectionCredential.IsPrivate || (connectionCredential.IsChild && !connectionCredential.Parent.IsPrivate))
                                    {
                                        return null;
                                    }
                                }
                            }

                            // Usage is recorded only after the rights and privacy checks pass.
                            DataEntryConnectionTypeService.TouchCredentialUsed(connectionCredential, connection, destination);

                            // Data entries use their own resolver with no owner. The user name and
                            // domain come from the data entry's fields before the resolver output
                            // replaces them.
                            if (connectionCredential.ConnectionType == ConnectionType.DataEntry)
                            {
                                info.UserName = connectionCredential.DataEntry.UserName;
                                info.Domain = connectionCredential.DataEntry.Domain;
                                info.AssociatedEmail = connectionCredential.MetaInformation.AssociatedEmail;
                                info.UPN = connectionCredential.MetaInformation.UPN;
                                resolver = new DataEntryCredentialResolver(connectionCredential.Credentials);
                                resolver.Execute(null, connectionCredential, destination);
                            }
                            else
                            {
                                // The entry is serialized, its variables expanded against the
                                // inheriting connection when one is given (otherwise the
                                // requesting one), and deserialized into a new object. Everything
                                // after this works on that expanded object.
                                connectionCredential = SerializationManager.LoadObjectFromString<Connection>(VariableManager.ReplaceVariables(SerializationManager.SaveObjectToString(connectionCredential), inheritingConnection ?? connection, 0, true), false);
                                // A credential override on the entry takes precedence. It is
                                // either a full credentials connection, or loose fields that are
                                // assembled into a temporary CredentialResolver connection.
                                var connectionOverride = ConnectionOverrideService.GetConnectionOverride(connectionCredential, OverrideMode.Credential);
                                if (connectionOverride != null)
                                {
                                    if (connectionOverride.CredentialsConnection != null)
                                    {
                                        info.UserName = connectionOverride.CredentialsConnection.Credentials.UserName;
                                        info.Domain = connectionOverride.CredentialsConnection.Credentials.Domain;
                                        info.AssociatedEmail = connectionOverride.CredentialsConnection.MetaInformation.AssociatedEmail;
                                        info.UPN = connectionOverride.CredentialsConnection.MetaInformation.UPN;

                                        // The resolver runs unless the entry would prompt while
                                        // the mode is Never. For example, PromptForPassword true
                                        // with mode Never leaves resolver null, so only the user
                                        // name, domain, email and UPN set above are returned, with
                                        // no password.
                                        if ((connectionOverride.CredentialsConnection.Credentials.PromptForPassword == false && connectionCredential.Credentials.PromptForCredential == false) || credentialResolveMode != CredentialResolveMode.Never)
                                        {
                                            resolver = ResolveCredentials(connectionOverride.CredentialsConnection, connection, destination, credentialResolveMode, true);
                                        }
                                    }
                                    else
                                    {
                                        // Builds a temporary CredentialResolver connection from
                                        // the override's fields, so it can go through Prepare and
                                        // ResolveCredentials like a stored entry.
                                        var credentialConnection = ConnectionService.CreateConnectionInstance(ConnectionType.CredentialResolver, false);
                                        credentialConnection.CredentialConnectionID = connectionOverride.CredentialConnectionID;
                                        credentialConnection.CredentialConnectionGroup = connectionOverride.CredentialConnectionGroup;
                                        credentialConnection.CredentialDynamicDescription = connectionOverride.CredentialDynamicDescription;
                                        credentialConnection.CredentialDynamicValue = connectionOverride.CredentialDynamicValue;
                                        credentialConnection.PersonalConnectionID = connectionOverride.PersonalCredentialConnectionID;
                                        credentialConnection.PamCredentialID = connectionOverride.PamCredentialId;
                                        credentialConnection.PamCredentialName = connectionOverride.PamCredentialName;
                                        // The override's credentials are cloned before use, so the
                                        // fill-ins below write to the clone and not to the
                                        // override object.
                                        credentialConnection.Credentials = connectionOverride.Credentials.Clone();
                                        // Values from the cloned credentials win, and the
                                        // override's loose user name, domain and password fill
                                        // only empty fields. For example, cloned UserName "" with
                                        // override UserName "u1" gives "u1".
                                        if (string.IsNullOrEmpty(credentialConnection.Credentials.UserName))
                                        {
                                            credentialConnection.Credentials.UserName = connectionOverride.UserName;
                                        }

                                        if (string.IsNullOrEmpty(credentialConnection.Credentials.Domain))
                                        {
                                            credentialConnection.Credentials.Domain = connectionOverride.Domain;
                                        }

                                        if (string.IsNullOrEmpty(credentialConnection.Credentials.Password))
                                        {
                                            credentialConnection.Credentials.Password = connectionOverride.Password;
                                        }

                                        // Passes the entry's password-variable restriction to the
                                        // temporary connection, and ResolveCredentials later
                                        // passes it on to the owner.
                                        credentialConnection.AllowPasswordVariable = connectionCredential.AllowPasswordVariable;
                                        // Prepare is told whether the temporary connection links
                                        // another credential (non-empty CredentialConnectionID)
                                        // and runs in Always mode. Its return value replaces the
                                        // temporary connection before the names are read.
                                        credentialConnection = ConnectionService.Prepare(credentialConnection, true, false, false, true, true, !string.IsNullOrEmpty(credentialConnection.CredentialConnectionID), CredentialResolveMode.Always);
                                        info.UserName = credentialConnection.Credentials.UserName;
                                        info.Domain = credentialConnection.Credentials.Domain;
                                        // Email and UPN here come from the stored entry, not from
                                        // the override.
                                        info.AssociatedEmail = connectionCredential.MetaInformation.AssociatedEmail;
                                        info.UPN = connectionCredential.MetaInformation.UPN;

                                        // Same gate as above. The temporary connection's
                                        // PromptForPassword and the entry's PromptForCredential
                                        // are both checked against Never mode.
                                        if ((credentialConnection.Credentials.PromptForPassword == false && connectionCredential.Credentials.PromptForCredential == false) || credentialResolveMode != CredentialResolveMode.Never)
                                        {
                                            resolver = ResolveCredentials(credentialConnection, connection, destination, credentialResolveMode, true);
                                        }
                                    }
                                }
                                else
                                {
                                    // No override. Names come straight from the expanded entry,
                                    // and the same Never/prompt gate decides whether the resolver
                                    // runs.
                                    info.UserName = connectionCredential.Credentials.UserName;
                                    info.Domain = connectionCredential.Credentials.Domain;
                                    info.AssociatedEmail = connectionCredential.MetaInformation.AssociatedEmail;
                                    info.UPN = connectionCredential.MetaInformation.UPN;

                                    if ((connectionCredential.Credentials.PromptForPassword == false && connectionCredential.Credentials.PromptForCredential == false) || credentialResolveMode != CredentialResolveMode.Never)
                                    {
                                        resolver = ResolveCredentials(connectionCredential, connection, destination, credentialResolveMode, true);
                                    }
                                }
                            }
                        }

                        break;
                    }
            }

            // A resolver's values replace every preliminary field in info, even when the
            // resolver's value is empty. Private-key fields are copied only when it produced key
            // data.
            if (resolver != null)
            {
                info.UserName = resolver.UserName;
                info.Domain = resolver.Domain;
                info.Password = resolver.Password;
                info.Description = resolver.Description;
                info.AssociatedEmail = resolver.AssociatedEmail;
                info.UPN = resolver.UPN;
                if (resolver.DataPrivateKey != null)
                {
                    info.PrivateKeyConnectionID = resolver.DataPrivateKey.PrivateKeyConnectionID;
                    info.PrivateKeyFileName = resolver.DataPrivateKey.PrivateKeyFileName;
                    info.PrivateKeyData = resolver.DataPrivateKey.PrivateKeyData;
                    info.PrivateKeyOverridePassword = resolver.DataPrivateKey.PrivateKeyOverridePassword;
                    info.PrivateKeyOverrideUsername = resolver.DataPrivateKey.PrivateKeyOverrideUsername;
                    info.PrivateKeyPassPhrase = resolver.DataPrivateKey.PrivateKeyPassPhrase;
                    info.PrivateKeyPromptForPassPhrase = resolver.DataPrivateKey.PrivateKeyPromptForPassPhrase;
                    // The key type is stored as its integer value; PrepareCredentials casts it
                    // back to PrivateKeyType.
                    info.PrivateKeyType = (int)resolver.DataPrivateKey.PrivateKeyType;
                }

                // Without a resolver these permission flags keep the values CredentialInfo is
                // created with.
                info.CanUseInsecure = resolver.CanUseInsecure;
                info.CanViewPassword = resolver.CanViewPassword;
                info.CanUsePassword = resolver.CanUsePassword;
            }

            return info;
        }

        /// <summary>
        /// A null connection opens for editing. Otherwise the entry's default action, or the global
        /// option when the entry says to inherit, is mapped to an open mode.
        /// </summary>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            if (connection == null)
            {
                return OpenConnectionMode.EditNew;
            }

            var action = connection.Credentials.DefaultAction;
            if (action == CredentialEntryAction.OptionInherit)
            {
                // Only one level of lookup. If the global option itself were OptionInherit, it
                // would reach GetOpenConnectionMode and map to OpenNew.
                action = OptionService.Options.DefaultCredentialEntryAction;
            }

            return GetOpenConnectionMode(action);
        }

        /// <summary>
        /// Finds the stored entry that supplies a connection's credentials. An override wins, then
        /// the direct link (data entries use their data-entry link), and only the inherited ID
        /// starts the walk up the inherited groups. Returns null when nothing is found.
        /// </summary>
        public static Connection GetInheritedCredentialConnection(Connection childConnection)
        {
            if (childConnection == null)
            {
                return null;
            }

            // An override's ID is looked up even when the entry it names is missing, so the result
            // can be null here without checking further.
            var connectionOverride = ConnectionOverrideService.GetConnectionOverride(childConnection, OverrideMode.Credential);
            if (connectionOverride != null)
            {
                return ConnectionService.FindConnection(connectionOverride.CredentialConnectionID);
            }

            string credentialConnectionID = childConnection.CredentialConnectionID;
            if (childConnection.ConnectionType == ConnectionType.DataEntry)
            {
                credentialConnectionID = childConnection.DataEntry.CredentialConnectionID;
            }

            // Any ID other than the inherited one, including an empty one, is passed to
            // FindConnection as is.
            if (credentialConnectionID != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
            {
                return ConnectionService.FindConnection(credentialConnectionID);
            }

            // Walks from the last group returned toward the first, and the first group with an
            // override or a non-inherited ID decides the result. For example, with groups [A, B,
            // C], C inheriting and B linking entry E, the method returns E.
            Connection[] connections = GroupConnectionTypeManager.GetInheritedGroups(childConnection, true);
            for (int i = connections.Length - 1; i > -1; i--)
            {
                Connection connection = connections[i];
                if (connection != null)
                {
                    connectionOverride = ConnectionOverrideService.GetConnectionOverride(connection, OverrideMode.Credential);
                    if (connectionOverride != null)
                    {
                        return ConnectionService.FindConnection(connectionOverride.CredentialConnectionID);
                    }

                    if (connection.CredentialConnectionID != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
                    {
                        // In this walk a group with an empty link gives null instead of a lookup.
                        return string.IsNullOrEmpty(connection.CredentialConnectionID) ? null : ConnectionService.FindConnection(connection.CredentialConnectionID);
                    }
                }           
            }

            return null;
        }

        /// <summary>
        /// Only CredentialResolver connections yield a private key. Null or any other type gives
        /// null.
        /// </summary>
        public static DataPrivateKey GetPrivateKey(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.CredentialResolver)
            {
                return null;
            }

            return connection.Credentials.ToPrivateKey();
        }

        /// <summary>
        /// Returns the host user name, domain and password that a connection would use. The order
        /// is: override, direct link, group walk, then the connection itself. Whenever the deciding
        /// entry's descriptor has category Indirect, an empty CredentialInfo is returned instead of
        /// its values. Values are read through ConnectionTypeService with false passed.
        /// </summary>
        public static CredentialInfo GetProcessedCredentials(Connection childConnection, DataEntryConnectionType dataEntryConnectionType = DataEntryConnectionType.None)
        {
            if (childConnection == null)
            {
                return null;
            }

            Connection connection;
            CredentialInfo toReturn = new CredentialInfo();
            // The override check comes before the connection's own link, just as in
            // GetInheritedCredentialConnection.
            var connectionOverride = ConnectionOverrideService.GetConnectionOverride(childConnection, OverrideMode.Credential);
            if (connectionOverride != null)
            {
                connection = ConnectionService.FindConnection(connectionOverride.CredentialConnectionID);
                if (connection != null)
                {
                    // An Indirect entry stops the lookup with empty values instead of reading its
                    // fields.
                    if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category == CredentialCategory.Indirect)
                    {
                        return toReturn;
                    }

                    toReturn.UserName = ConnectionTypeService.GetHostUserName(connection, false);
                    toReturn.Domain = ConnectionTypeService.GetHostDomain(connection, false);
                    toReturn.Password = ConnectionTypeService.GetHostPassword(connection, false);
                    return toReturn;
                }
                else
                {
                    // The override names no entry that can be found, so its own loose fields are
                    // returned.
                    toReturn.UserName = connectionOverride.UserName;
                    toReturn.Domain = connectionOverride.Domain;
                    toReturn.Password = connectionOverride.Password;
                    return toReturn;
                }
            }

            string credentialConnectionID = childConnection.CredentialConnectionID;
            // Data entries choose their send-key link or their ordinary link according to
            // dataEntryConnectionType. A CredentialResolver connection has its ID blanked, so it
            // takes the non-inherited branch and, if that lookup finds nothing, reports its own
            // values.
            if (childConnection.ConnectionType == ConnectionType.DataEntry)
            {
                if (dataEntryConnectionType == DataEntryConnectionType.ApplicationSendKey)
                {
                    credentialConnectionID = childConnection.DataEntry.SendKeyCredentialConnectionID;
                }
                else
                {
                    credentialConnectionID = childConnection.DataEntry.CredentialConnectionID;
                }
            }
            else if (childConnection.ConnectionType == ConnectionType.CredentialResolver)
            {
                credentialConnectionID = string.Empty;
            }

            // Every ID except the inherited one is decided here, whether or not the lookup
            // succeeds.
            if (credentialConnectionID != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
            {
                connection = ConnectionService.FindConnection(credentialConnectionID);
                if (connection != null)
                {
                    if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category == CredentialCategory.Indirect)
                    {
                        return toReturn;
                    }
                    
                    toReturn.UserName = ConnectionTypeService.GetHostUserName(connection, false);
                    toReturn.Domain = ConnectionTypeService.GetHostDomain(connection, false);
                    toReturn.Password = ConnectionTypeService.GetHostPassword(connection, false);
                    return toReturn;
                }
                else
                {
                    // The direct link was not found, so the connection's own credential type
                    // decides and its own host values are returned.
                    if (CredentialTypeManager.Find(childConnection.Credentials.CredentialType, childConnection.Credentials.ConnectionSubType).Category == CredentialCategory.Indirect)
                    {
                        return toReturn;
                    }
                    
                    toReturn.UserName = ConnectionTypeService.GetHostUserName(childConnection, false);
                    toReturn.Domain = ConnectionTypeService.GetHostDomain(childConnection, false);
                    toReturn.Password = ConnectionTypeService.GetHostPassword(childConnection, false);
                    return toReturn;
                }
            }

            // Same reverse walk over the inherited groups as in GetInheritedCredentialConnection.
            Connection[] connections = GroupConnectionTypeManager.GetInheritedGroups(childConnection, true);
            for (int i = connections.Length - 1; i > -1; i--)
            {
                Connection connectionInheritance = connections[i];
                if (connectionInheritance != null)
                {
                    connectionOverride = ConnectionOverrideService.GetConnectionOverride(connectionInheritance, OverrideMode.Credential);
                    if (connectionOverride != null)
                    {
                        // A group override naming a missing entry falls back to the override's
                        // loose fields, just as for the connection's own override.
                        connection = ConnectionService.FindConnection(connectionOverride.CredentialConnectionID);
                        if (connection != null)
                        {
                            if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category == CredentialCategory.Indirect)
                            {
                                return toReturn;
                            }
                            
                            toReturn.UserName = ConnectionTypeService.GetHostUserName(connection, false);
                            toReturn.Domain = ConnectionTypeService.GetHostDomain(connection, false);
                            toReturn.Password = ConnectionTypeService.GetHostPassword(connection, false);
                            return toReturn;
                        }
                        else
                        {
                            toReturn.UserName = connectionOverride.UserName;
                            toReturn.Domain = connectionOverride.Domain;
                            toReturn.Password = connectionOverride.Password;
                            return toReturn;
                        }
                    }
                    else
                    {
                        // Unlike GetInheritedCredentialConnection, a group with an empty link
                        // supplies its own host values here. A non-empty link that finds nothing
                        // lets the walk move on to the next group.
                        if (connectionInheritance.CredentialConnectionID != "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
                        {
                            if (string.IsNullOrEmpty(connectionInheritance.CredentialConnectionID))
                            {
                                toReturn.UserName = ConnectionTypeService.GetHostUserName(connectionInheritance, false);
                                toReturn.Domain = ConnectionTypeService.GetHostDomain(connectionInheritance, false);
                                toReturn.Password = ConnectionTypeService.GetHostPassword(connectionInheritance, false);
                                return toReturn;
                            }
                            else
                            {
                                connection = ConnectionService.FindConnection(connectionInheritance.CredentialConnectionID);
                                if (connection != null)
                                {
                                    if (CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType).Category == CredentialCategory.Indirect)
                                    {
                                        return toReturn;
                                    }
                                    
                                    toReturn.UserName = ConnectionTypeService.GetHostUserName(connection, false);
                                    toReturn.Domain = ConnectionTypeService.GetHostDomain(connection, false);
                                    toReturn.Password = ConnectionTypeService.GetHostPassword(connection, false);
                                    return toReturn;
                                }
                            }
                        }
                    }
                }
            }

            // No group decided the result, so the connection's own values are used, subject to the
            // same Indirect check.
            if (CredentialTypeManager.Find(childConnection.Credentials.CredentialType, childConnection.Credentials.ConnectionSubType).Category == CredentialCategory.Indirect)
            {
                return toReturn;
            }
            
            toReturn.UserName = ConnectionTypeService.GetHostUserName(childConnection, false);
            toReturn.Domain = ConnectionTypeService.GetHostDomain(childConnection, false);
            toReturn.Password = ConnectionTypeService.GetHostPassword(childConnection, false);
            return toReturn;
        }

        /// <summary>
        /// Returns null for null credentials or an unregistered type and subtype. Otherwise the
        /// matching descriptor creates a resolver.
        /// </summary>
        public static CredentialResolver GetResolver(CredentialsConnection credentialConnection)
        {
            if (credentialConnection == null)
            {
                return null;
            }

            var descriptor = Find(credentialConnection.CredentialType, credentialConnection.ConnectionSubType);
            if (descriptor == null)
            {
                return null;
            }

            // The descriptor receives the object returned by Clone(), not the caller's credentials
            // object.
            credentialConnection = credentialConnection.Clone();
            return descriptor.CreateResolver(credentialConnection);
        }

        /// <summary>
        /// Builds a string key from a type and subtype. Default gets a "Cred" prefix, an empty
        /// subtype gives the enum name alone, and otherwise the name and subtype are joined with no
        /// separator. For example, type X with subtype "Y" gives "XY", and Default gives
        /// "CredDefault" whatever its subtype.
        /// </summary>
        public static string GetTypeID(CredentialResolverConnectionType connectionType, string connectionSubType)
        {
            if (connectionType == CredentialResolverConnectionType.Default)
            {
                return "Cred" + connectionType;
            }

            if (string.IsNullOrEmpty(connectionSubType))
            {
                return connectionType.ToString();
            }

            return connectionType + connectionSubType;
        }

        /// <summary>
        /// Resolves the credential and writes the results into the destination's fields, clearing
        /// the link fields there so the connection carries literal values afterwards. Returns false
        /// when resolution gives null and true otherwise. Throws UserCancelConnectionException when
        /// a private-vault search finds nothing or the resolved credential does not allow using the
        /// password.
        /// </summary>
        public static bool PrepareCredentials(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination, string privateVaultSearchString = null, CredentialResolveMode credentialResolveMode = CredentialResolveMode.Always, Connection inheritingConnection = null)
        {
            // A private-vault search is first turned into a concrete personal ID, after variable
            // expansion of the search string. The ID is stored in the personal field for the
            // destination.
            if (credentialConnectionID == "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC")
            {
                // An explicit search string takes priority over the one on the connection. Here
                // the connection must be non-null, because it is read before
                // GetCredentialResolved's null check.
                string searchString = privateVaultSearchString ?? connection.CredentialPrivateVaultSearchString;
                searchString = VariableManager.ReplaceVariables(searchString, connection, 0, true);
                // If no private entry matches the expanded search, the connection is aborted by
                // throwing instead of returning false.
                string credentialConnectionId = PrivateConnectionService.FindConnectionIDByName(searchString, ConnectionType.CredentialResolver).GetConnectionID(true);
                if (credentialConnectionId == null)
                {
                    throw new UserCancelConnectionException();
                }

                if (destination == CredentialRepositoryDestination.VPN)
                {
                    connection.VPN.PersonalConnectionID = credentialConnectionId;
                }
                else if (destination == CredentialRepositoryDestination.GatewayRDP)
                {
                    connection.RDP.GatewayPersonalConnectionID = credentialConnectionId;
                }
                else if (destination == CredentialRepositoryDestination.OpenConnectionDataEntry)
                {
                    connection.DataEntry.PersonalConnectionID = credentialConnectionId;
                }
                else
                {
                    connection.PersonalConnectionID = credentialConnectionId;
                }
            }

            //we failed to resolve credentials
            var credentialInfo = GetCredentialResolved(connection, credentialConnectionID, destination, credentialResolveMode, inheritingConnection);
            if (credentialInfo == null)
            {
                return false;
            }

            // Resolution can succeed yet deny use of the password. That case ends with a message
            // and an exception, not with false.
            if (!credentialInfo.CanUsePassword)
            {
                UIService.ShowMessage(MsgResources.UnableToResolveCredentialYouDoNotHaveTheRequiredRights);
                //Throw to abort the connection
                throw new UserCancelConnectionException();
            }
            
            // With the Parent user-name format, the format is copied from the entry that supplied
            // the credential. The two fixed IDs in the first case have no such entry, and if no
            // entry is found the format stays Parent.
            if (connection.UserNameFormat == ConnectionUserNameFormat.Parent)
            {
                Connection connectionRelatedToCredential = null;

                switch (credentialConnectionID)
                {
                    case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                        break;
                    case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                            // Both personal-link IDs look up the connection's own
                            // PersonalConnectionID through PrivateConnectionService.
                            connectionRelatedToCredential = PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                        break;
                    case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                        connectionRelatedToCredential = TemplateService.CreateMyPersonalCredentials(false);
                        break;
                    case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                        // For the inherited ID, the supplying entry is found by the same
                        // override-then-groups walk as GetInheritedCredentialConnection.
                        connectionRelatedToCredential = GetInheritedCredentialConnection(connection);
                        break;
                    default:
                        connectionRelatedToCredential = ConnectionService.FindConnection(credentialConnectionID);
                        break;
                }

                if (connectionRelatedToCredential != null)
                {
                    connection.UserNameFormat = connectionRelatedToCredential.UserNameFormat;
                }
            }

            //if inherited read attribute and set them here
            if (credentialConnectionID == "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF")
            {
                // The resolved key fields are rebuilt into a DataPrivateKey so they can be
                // compared with an empty one below.
                DataPrivateKey dataPrivate = new DataPrivateKey();
                dataPrivate.PrivateKeyConnectionID = credentialInfo.PrivateKeyConnectionID;
                dataPrivate.PrivateKeyFileName = credentialInfo.PrivateKeyFileName;
                dataPrivate.PrivateKeyData = credentialInfo.PrivateKeyData;
                dataPrivate.PrivateKeyOverridePassword = credentialInfo.PrivateKeyOverridePassword;
                dataPrivate.PrivateKeyOverrideUsername = credentialInfo.PrivateKeyOverrideUsername;
                dataPrivate.PrivateKeyPassPhrase = credentialInfo.PrivateKeyPassPhrase;
                dataPrivate.PrivateKeyPromptForPassPhrase = credentialInfo.PrivateKeyPromptForPassPhrase;
                dataPrivate.PrivateKeyType = (PrivateKeyType)credentialInfo.PrivateKeyType;
                // Key data is applied only when it differs from a new empty DataPrivateKey, so an
                // inherited credential without a key leaves the connection's own key untouched.
                if (!DataPrivateKey.IsEqual(dataPrivate, new DataPrivateKey()))
                {
                    ConnectionTypeService.Find(connection).SetPrivateKey(connection, dataPrivate);
                }
            }

            // This flag can only be turned off here, never turned back on.
            if (!credentialInfo.CanUseInsecure)
            {
	           connection.Credentials.CanUseInsecure = false;
            }

            // Each destination clears its own link fields and takes the resolved values.
            // Destinations without a case, such as ConnectionPolicies or FallBackCredential,
            // change nothing here, but true is still returned.
            switch (destination)
            {
                case CredentialRepositoryDestination.Connection:
                    connection.CredentialConnectionID = string.Empty;
                    connection.PersonalConnectionID = string.Empty;
                    connection.CredentialDynamicValue = string.Empty;
                    connection.HostUserName = credentialInfo.UserName;
                    connection.HostDomain = credentialInfo.Domain;
                    connection.HostPassword = credentialInfo.Password;
                    connection.MetaInformation.AssociatedEmail = credentialInfo.AssociatedEmail;
                    connection.MetaInformation.UPN = credentialInfo.UPN;
                    break;
                case CredentialRepositoryDestination.VPN:
                    // VPN values go through the descriptor for the VPN application. When no
                    // descriptor matches, the VPN link fields and values are left as they were.
                    var descriptorVPN = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
                    if (descriptorVPN != null)
                    {
                        connection.VPN.VPNCredentialConnectionID = string.Empty;
                        connection.VPN.PersonalConnectionID = string.Empty;
                        connection.VPN.CredentialDynamicValue = string.Empty;
                        descriptorVPN.SetUserName(connection, credentialInfo.UserName);
                        descriptorVPN.SetDomain(connection, credentialInfo.Domain);
                        descriptorVPN.SetPassword(connection, credentialInfo.Password);
                    }

                    break;
                case CredentialRepositoryDestination.GatewayRDP:
                    // The gateway also drops its private-vault search string, so a later call does
                    // not search again.
                    connection.RDP.GatewayCredentialConnectionID = string.Empty;
                    connection.RDP.GatewayPrivateVaultSearchString = string.Empty;
                    connection.RDP.GatewayPersonalConnectionID = string.Empty;
                    connection.RDP.GatewayCredentialDynamicValue = string.Empty;
                    connection.RDP.GatewayUserName = credentialInfo.UserName;
                    connection.RDP.GatewayDomain = credentialInfo.Domain;
                    connection.RDP.GatewayPassword = credentialInfo.Password;
                    break;
                case CredentialRepositoryDestination.ToolsExceptExternalApp:
                    connection.Tools.CredentialConnectionID = string.Empty;
                    connection.Tools.PersonalConnectionID = string.Empty;
                    connection.Tools.CredentialDynamicValue = string.Empty;
                    connection.Tools.UserName = credentialInfo.UserName;
                    connection.Tools.Domain = credentialInfo.Domain;
                    connection.Tools.Password = credentialInfo.Password;
                    break;
                case CredentialRepositoryDestination.OpenConnectionDataEntry:
                    // A data entry can have several types. The plain and web-browser field sets
                    // are filled independently, and only the web-browser case clears the
                    // data-entry link.
                    if (connection.DataEntry.HasType(DataEntryConnectionType.None))
                    {
                        connection.DataEntry.UserName = credentialInfo.UserName;
                        connection.DataEntry.Domain = credentialInfo.Domain;
                        connection.DataEntry.Password = credentialInfo.Password;
                    }

                    if (connection.DataEntry.HasType(DataEntryConnectionType.WebBrowser))
                    {
                        connection.DataEntry.CredentialConnectionID = string.Empty;
                        connection.DataEntry.WebUserName = credentialInfo.UserName;
                        connection.DataEntry.WebDomain = credentialInfo.Domain;
                        connection.DataEntry.WebPassword = credentialInfo.Password;
                    }

                    // Email and UPN are copied whichever data-entry types are present.
                    connection.MetaInformation.AssociatedEmail = credentialInfo.AssociatedEmail;
                    connection.MetaInformation.UPN = credentialInfo.UPN;
                    break;
                case CredentialRepositoryDestination.Terminal:
                    // Only the user name and password are written for send-key; no domain field is
                    // set here.
                    if (connection.DataEntry.HasType(DataEntryConnectionType.ApplicationSendKey))
                    {
                        connection.DataEntry.ApplicationSendKeyUsername = credentialInfo.UserName;
                        connection.DataEntry.ApplicationSendKeyPassword = credentialInfo.Password;
                    }

                    break;
                case CredentialRepositoryDestination.PuttyProxy:
                    // Proxy values are written without clearing any link field.
                    connection.Putty.ProxyUserName = credentialInfo.UserName;
                    connection.Putty.ProxyDomain = credentialInfo.Domain;
                    connection.Putty.ProxyPassword = credentialInfo.Password;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Copies only the domain, and only when the ID names a stored CredentialResolver entry of
        /// type Default. Resolution passes ConnectionPolicies as the destination, which
        /// GetCredentialResolved excludes from the empty-Guid selection prompt. Destinations other
        /// than the four listed are ignored.
        /// </summary>
        public static void PrepareCredentialsDomainOnly(Connection connection, string credentialConnectionID, CredentialRepositoryDestination destination)
        {
            if (!IsDefaultCredentialEntry(credentialConnectionID))
                return;

            // The default resolve mode (Always) is used, so the resolver is never skipped because
            // of a prompt flag.
            var credentialInfo = GetCredentialResolved(connection, credentialConnectionID, CredentialRepositoryDestination.ConnectionPolicies);
            if (credentialInfo == null)
            {
                return;
            }

            switch (destination)
            {
                case CredentialRepositoryDestination.Connection:
                    connection.HostDomain = credentialInfo.Domain;
                    break;
                case CredentialRepositoryDestination.VPN:
                    var descriptorVPN = VPNService.Find(connection.VPN.Application, connection.VPN.ApplicationSubType);
                    if (descriptorVPN != null)
                    {
                        descriptorVPN.SetDomain(connection, credentialInfo.Domain);
                    }

                    break;
                case CredentialRepositoryDestination.GatewayRDP:
                    connection.RDP.GatewayDomain = credentialInfo.Domain;
                    break;
                case CredentialRepositoryDestination.OpenConnectionDataEntry:
                    connection.DataEntry.Domain = credentialInfo.Domain;
                    break;
            }
        }

        /// <summary>
        /// Runs the descriptor's resolver for one credential entry on behalf of owner and returns
        /// it so its output fields can be read. Returns null when there is no entry, no descriptor,
        /// or Execute returns false. Dynamic values are injected into the entry's credentials
        /// before serialization, owner variables are expanded in the serialized text, the Cid is
        /// restored after reloading, and Execute then runs against a clone carrying the reloaded
        /// credentials.
        /// </summary>
        public static CredentialResolver ResolveCredentials(Connection connectionCredential, Connection owner, CredentialRepositoryDestination destination, CredentialResolveMode credentialResolveMode, bool resolveSensitive)
        {
            if (connectionCredential == null)
            {
                return null;
            }

            CredentialsConnection credentials = connectionCredential.Credentials;
            CredentialResolver resolver = GetResolver(credentials);
            if (resolver == null)
            {
                return null;
            }

            // The mode is set before injection and execution, so both see the caller's Never or
            // Always.
            resolver.CredentialResolveMode = credentialResolveMode;
            resolver.InjectDynamicValue(credentials, owner, destination);
            // Cid is captured before the round trip and written back afterwards, so the reloaded
            // credentials carry the same Cid as the source.
            Guid cid = credentials.Cid;
            credentials = SerializationManager.LoadObjectFromString<CredentialsConnection>(VariableManager.ResolveLinkedOwnerVariables(SerializationManager.SaveObjectToString(credentials), owner), false);
            credentials.Cid = cid;
            // The clone receives the expanded credentials, so the resolver runs against the clone
            // and not against connectionCredential as passed in.
            connectionCredential = connectionCredential.Clone();
            connectionCredential.Credentials = credentials;
            // A false result discards the resolver, so callers cannot tell a failed execution from
            // a missing descriptor.
            if (!resolver.Execute(connectionCredential, owner, destination))
            {
                return null;
            }

            if (!connectionCredential.AllowPasswordVariable && owner != null)
            {
                // Inherit the credential connection limitation
                owner.AllowPasswordVariable = false;
            }
            return resolver;
        }

        /// <summary>
        /// Null and non-CredentialResolver connections are ignored. Otherwise the credentials store
        /// the connection string.
        /// </summary>
        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.CredentialResolver)
            {
                return;
            }

            connection.Credentials.SetConnectionString(connectionString);
        }

        /// <summary>
        /// Null and non-CredentialResolver connections are ignored. Otherwise the credentials store
        /// the private key.
        /// </summary>
        public static void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            if (connection == null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.CredentialResolver)
            {
                return;
            }

            connection.Credentials.SetPrivateKey(privateKey);
        }

        /// <summary>
        /// Tells whether credential connection can be resolved with dynamic value.
        /// </summary>
        /// <param name="credentialConnectionId"></param>
        /// <returns></returns>
        public static bool SupportCredentialDynamicValue(string credentialConnectionId, bool isPrivateVault = false)
        {
            // Private-vault IDs are looked up through PrivateConnectionService, all others through
            // ConnectionManager. Unknown IDs, and entries without a matching descriptor, give
            // false.
            var credential = isPrivateVault ? PrivateConnectionService.FindConnection(credentialConnectionId) : ConnectionManager.FindConnection(credentialConnectionId);
            if (credential == null)
            {
                return false;
            }

            var descriptor = Find(credential);
            if (descriptor == null)
            {
                return false;
            }

            return descriptor.SupportCredentialDynamicValue(credential);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Maps a credential entry action to an open mode. Manage opens for editing, and any action
        /// not listed maps to OpenNew.
        /// </summary>
        private static OpenConnectionMode GetOpenConnectionMode(CredentialEntryAction action)
        {
            switch (action)
            {
                case CredentialEntryAction.OpenConnection:
                    return OpenConnectionMode.OpenNew;
                case CredentialEntryAction.WebBrowser:
                    return OpenConnectionMode.WebBrowser;
                case CredentialEntryAction.Manage:
                    return OpenConnectionMode.EditNew;
                case CredentialEntryAction.DataEntry:
                    return OpenConnectionMode.DataEntry;
                case CredentialEntryAction.ApplicationSendKey:
                    return OpenConnectionMode.ApplicationSendKey;
                default:
                    return OpenConnectionMode.OpenNew;
            }
        }

        /// <summary>
        /// Returns true whether the Credential entry resolve to a default host domain.
        /// </summary>
        /// <param name="credentialConnectionId"></param>
        /// <returns></returns>
        private static bool IsDefaultCredentialEntry(string credentialConnectionId)
        {
            // Only a stored CredentialResolver entry of type Default qualifies. Missing entries
            // and entries of other connection types give false.
            var credential = ConnectionService.FindConnection(credentialConnectionId);
            if (credential == null || credential.ConnectionType != ConnectionType.CredentialResolver)
            {
                return false;
            }

            return credential.Credentials.CredentialType == CredentialResolverConnectionType.Default;
        }

        /// <summary>
        /// Built-in descriptors are registered first, so they come first in Find's scan.
        /// </summary>
        private static void Load()
        {
            LoadDefaultDescriptors();
            LoadRemoteDesktopManagerDescriptors();
        }

        /// <summary>
        /// Builds the candidate list and shows it. A null pick throws
        /// UserCancelConnectionException, so callers never receive null. The private-vault search
        /// list holds only data entries, filtered by group unless the group is empty. The other
        /// lists take CredentialResolver entries and User-type data entries from the group.
        /// </summary>
        private static Connection SelectCredentialsFromList(string connectionName, string groupName, bool promptFromPrivateVault, bool isPrivateVaultSearch)
        {
            Connection[] connections;
            if (promptFromPrivateVault)
            {
                if (isPrivateVaultSearch)
                {
                    // For a search, entries in any group pass when groupName is empty; otherwise
                    // the entry's Groups must contain the name.
                    connections = PrivateConnectionService.CredentialsAndCredentialDataEntries.Where(c => (c.Groups.Contains(groupName) || string.IsNullOrEmpty(groupName)) && c.ConnectionType == ConnectionType.DataEntry).ToArray();
                }
                else
                {
                    connections = PrivateConnectionService.FindConnectionsInGroup(groupName).Where(c => c.ConnectionType == ConnectionType.CredentialResolver || (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.HasType(DataEntryConnectionType.User))).ToArray();
                }
            }
            else
            {
                connections = ConnectionService.FindConnectionsInGroup(groupName).Where(c => c.ConnectionType == ConnectionType.CredentialResolver || (c.ConnectionType == ConnectionType.DataEntry && c.DataEntry.HasType(DataEntryConnectionType.User))).ToArray();
            }
            // The flags are passed in a different order than this method receives them: search
            // flag first, then the private-vault flag.
            Connection selectedCredential = ShowCredentialList(connections, connectionName, groupName, isPrivateVaultSearch, promptFromPrivateVault);
            
            if (selectedCredential == null)
            {
                throw new UserCancelConnectionException();
            }

            return selectedCredential;
        }

        /// <summary>
        /// True only when a descriptor is registered for the pair and SupportService accepts it.
        /// The connection argument must be non-null.
        /// </summary>
        public static bool IsSupported(CredentialsConnection connection)
        {
            var credentialResolverConnectionTypeDescriptor = Find(connection.CredentialType, connection.ConnectionSubType);
            return credentialResolverConnectionTypeDescriptor != null && SupportService.IsSupported(credentialResolverConnectionTypeDescriptor);
        }

        /// <summary>
        /// Same check as the overload above, for a type and subtype given directly.
        /// </summary>
        public static bool IsSupported(CredentialResolverConnectionType type, string subType)
        {
            var credentialResolverConnectionTypeDescriptor = Find(type, subType);
            return credentialResolverConnectionTypeDescriptor != null && SupportService.IsSupported(credentialResolverConnectionTypeDescriptor);
        }
        
        #endregion

        #region Descriptors

        /// <summary>
        /// The built-in descriptors, added in a fixed order before any others.
        /// </summary>
        private static void LoadDefaultDescriptors()
        {
            descriptors.Add(new DefaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new WindowsVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new ConnectionStringCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PrivateKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new OTPCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordListResolverConnectionTypeDescriptor());
        }

        /// <summary>
        /// The remaining descriptors follow the built-in ones. Their order matters only if two
        /// claim the same type and subtype.
        /// </summary>
        private static void LoadRemoteDesktopManagerDescriptors()
        {
            descriptors.Add(new ApiKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AppleKeychainCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new AzureKeyVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new CyberArkAimCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new CyberArkCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DashlaneCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DaldevelHubCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new DPSCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new FirefoxCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new GoogleChromeCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KeePassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new KeeperCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new LastPassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PassPortalCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordSafeCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordstateCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PasswordVaultManagerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PleasantPasswordServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new PMProCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new OnePasswordCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new SecretServerCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new TeamPassCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new TrueKeyCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new ZohoVaultCredentialResolverConnectionTypeDescriptor());
            descriptors.Add(new BitwardenCredentialResolverConnectionTypeDescriptor());
        }

        /// <summary>
        /// The dialog runs inside ThreadManager.Invoke, and the pick is captured by the closure.
        /// connection is read after Invoke returns; if the action has not run by then, null is
        /// returned, which SelectCredentialsFromList treats as a cancel.
        /// </summary>
        private static Connection ShowCredentialList(Connection[] connections, string connectionName, string group, bool isPrivateVaultSearch, bool promptFromPrivateVault)
        {
            Connection connection = null;
            ThreadManager.Invoke(new Action(() =>
            {
                connection = UIService.ShowSelectCredentialsFromList(connections, group, promptFromPrivateVault, isPrivateVaultSearch);
            }), false, false);

            return connection;
        }

        #endregion
    }
}
