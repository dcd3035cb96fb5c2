/*
 * Resolves credentials for an entry that inherits them. It walks the entry's inherited groups and
 * takes the first group, counted from the end of the array, that defines credentials. Each
 * candidate group is cloned and has its inherit overrides applied before its values are read. A
 * group with its own username or password supplies them directly. A group that points at another
 * credential source has that source prepared on the clone, after SetPrivateKey takes a private key
 * from any nested credential-storage entry. HasPromptForCredentials repeats the same walk to
 * report whether the chosen group's host would prompt.
 */
using Daldevel.RemoteDesktopManager.Business.Interfaces;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialInheritedResolver : CredentialResolver
    {
        /// <summary>
        /// These are special CredentialConnectionID values checked by the walk and by
        /// SetPrivateKey. SetPrivateKey looks up any other ID as a connection ID.
        /// </summary>
        private const string NoCredentialsKey = "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
        private const string AskCredentialEveryTimeKey = "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
        private const string PrivateCredentialKey = "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
        private const string PersonalCredentialKey = "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
        private const string SpecificEntryKey = "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";

        public CredentialInheritedResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.AlwaysNew)
        {
        }

        public override bool Execute(Connection credConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // if the owner is a RDS, and has Gateway set to Inherits Connection Settings
            if (owner.ConnectionType == ConnectionType.RemoteDesktopServices || (owner.ConnectionType == ConnectionType.MicrosoftRemoteDesktop && destination == CredentialRepositoryDestination.FileTransfer))
            {
                // When the gateway inherits connection settings, the owner's inherited mode is
                // overwritten with the gateway's mode. This changes the owner object itself and
                // affects the root choice below.
                if (owner.RDP != null && owner.RDP.GatewayUsageMethod == RDPGatewayUsageMethod.InheritsFromConnectionSettings)
                {
                    owner.CredentialInheritedMode = owner.RDP.GatewayCredentialInheritedMode;
                }
            }

            // Only the SpecificEntry and ThisEntry modes let GetInheritedGroups go to the root;
            // every other mode passes false.
            bool goToRoot = true;

            if (owner.CredentialInheritedMode != CredentialInheritedMode.SpecificEntry && owner.CredentialInheritedMode != CredentialInheritedMode.ThisEntry)
            {
                goToRoot = false;
            }

            var inheritedGroups = Managers.GroupConnectionTypeManager.GetInheritedGroups(owner, goToRoot);

            // The loop runs from the last array element to the first and stops at the first group
            // that qualifies, so later elements win over earlier ones.
            for (var i = inheritedGroups.Length - 1; i > -1; i--)
            {
                var group = inheritedGroups[i];
                if (group != null)
                {
                    var info = GetCredentialInfo(group);

                    // A group qualifies if it has a credential ID, a username or password from
                    // GetCredentialInfo, or a credentials override for inheritance.
                    if (!string.IsNullOrEmpty(group.CredentialConnectionID) || !string.IsNullOrEmpty(info.UserName) || !string.IsNullOrEmpty(info.Password) || Kernel.ConnectionOverrideService.HasCredentialsOverride(group, OverrideMode.Inherit))
                    {
                        // NoCredentialsKey without such an override does not end the walk; the
                        // search continues with the next earlier group.
                        if (group.CredentialConnectionID == NoCredentialsKey && !Kernel.ConnectionOverrideService.HasCredentialsOverride(group, OverrideMode.Inherit))
                        {
                            continue;
                        }

                        // Overrides are applied to a clone so the group in the tree keeps its own
                        // values, and the info is read again after they are applied.
                        Connection clone = group.Clone(true);
                        if (Kernel.ConnectionOverrideService.HasOverride(clone, OverrideMode.Inherit))
                        {
                            Kernel.ConnectionOverrideService.ApplyOverride(clone, OverrideMode.Inherit, true);
                            info = GetCredentialInfo(clone);
                        }

                        // AskCredentialEveryTimeKey ends the walk and returns false with no
                        // credentials set.
                        if (clone.CredentialConnectionID == AskCredentialEveryTimeKey)
                        {
                            return false;
                        }

                        // If no ID is left after overrides, the group holds the credentials
                        // itself. A StaticDomain override replaces the domain with
                        // MetaInformation.Domain before the values are copied.
                        if (string.IsNullOrEmpty(clone.CredentialConnectionID))
                        {
                            if (clone.DomainOverrideType == DomainOverrideType.StaticDomain)
                            {
                                info.Domain = clone.MetaInformation.Domain;
                            }

                            SetCredentialValues(info);
                            SetAsForeignPassword(group);
                            return true;
                        }

                        // SetPrivateKey runs first: it fills DataPrivateKey and may set the
                        // clone's PersonalConnectionID before the clone is prepared.
                        SetPrivateKey(clone);

                        // The referenced source is prepared on the clone with this resolver's
                        // mode, and the info is then read back from the clone.
                        Managers.CredentialTypeManager.PrepareCredentials(clone, clone.CredentialConnectionID, CredentialRepositoryDestination.Auto, clone.CredentialPrivateVaultSearchString, CredentialResolveMode);

                        info = GetCredentialInfo(clone);

                        if (clone.DomainOverrideType == DomainOverrideType.StaticDomain)
                        {
                            info.Domain = clone.MetaInformation.Domain;
                        }

                        SetCredentialValues(info);
                        SetAsForeignPassword(group);
                        return true;
                    }
                }
            }

            // If no group qualifies, no values are set but the method still returns true.
            return true;
        }

        public override bool HasPromptForCredentials(Connection connection)
        {
            // This uses the same root rule as Execute. The gateway remap is not applied here, and
            // usernames and passwords are read from GroupDetails, not from GetCredentialInfo.
            bool goToRoot = true;

            if (connection.CredentialInheritedMode != CredentialInheritedMode.SpecificEntry && connection.CredentialInheritedMode != CredentialInheritedMode.ThisEntry)
            {
                goToRoot = false;
            }

            var inheritedGroups = Managers.GroupConnectionTypeManager.GetInheritedGroups(connection, goToRoot);

            for (var i = inheritedGroups.Length - 1; i > -1; i--)
            {
                var group = inheritedGroups[i];
                if (group != null)
                {
                    if (!string.IsNullOrEmpty(group.CredentialConnectionID) || !string.IsNullOrEmpty(group.GroupDetails.UserName) || !string.IsNullOrEmpty(group.GroupDetails.Password) || Kernel.ConnectionOverrideService.HasOverride(group, OverrideMode.Inherit))
                    {
                        if (group.CredentialConnectionID == NoCredentialsKey && !Kernel.ConnectionOverrideService.HasCredentialsOverride(group, OverrideMode.Inherit))
                        {
                            continue;
                        }

                        Connection clone = group.Clone(true);

                        if (Kernel.ConnectionOverrideService.HasOverride(group, OverrideMode.Inherit))
                        {
                            Kernel.ConnectionOverrideService.ApplyOverride(clone, OverrideMode.Inherit, true);
                        }

                        // The clone's host decides the answer; if no group qualifies, the method
                        // returns true.
                        return Kernel.ConnectionTypeService.GetHostHasPromptForCredentials(clone);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Email and UPN always come from MetaInformation. A VaultAccount that is not a template
        /// takes its values from GroupDetails; every other entry uses its host username, domain and
        /// password.
        /// </summary>
        private CredentialInfo GetCredentialInfo(Connection clone)
        {
            CredentialInfo info = new CredentialInfo();

            @info.AssociatedEmail = clone.MetaInformation.AssociatedEmail;
            @info.UPN = clone.MetaInformation.UPN;

            if (clone.ConnectionType == ConnectionType.VaultAccount && clone.GroupDetails.GroupType != GroupConnectionType.Template)
            {
                info.UserName = clone.GroupDetails.UserName;
                info.Domain = clone.GroupDetails.Domain;
                info.Password = clone.GroupDetails.Password;
            }
            else
            {
                info.UserName = clone.HostUserName;
                info.Domain = clone.HostDomain;
                info.Password = clone.HostPassword;
            }

            return info;
        }

        private void SetCredentialValues(CredentialInfo info)
        {
            // A null info leaves the current values unchanged.
            if (info == null)
                return;

            UserName = info.UserName;
            Domain = info.Domain;
            Password = info.Password;
            AssociatedEmail = info.AssociatedEmail;
            UPN = info.UPN;
        }

        /// <summary>
        /// Fills DataPrivateKey from the entry that the connection's credential ID points at, but
        /// only when that entry is a credential-storage vault entry. Any other target leaves
        /// DataPrivateKey unchanged.
        /// </summary>
        private void SetPrivateKey(Connection connection)
        {
            Connection personalConnection = null;

            // For PrivateCredentialKey, the search string has its variables replaced and is looked
            // up by name among private vault entries. The resulting ID is written to
            // PersonalConnectionID for use by the switch below.
            if (connection.CredentialConnectionID == PrivateCredentialKey)
            {
                var privateVaultString = connection.CredentialPrivateVaultSearchString;
                privateVaultString = Managers.VariableManager.ReplaceVariables(privateVaultString, connection);

                var connectionSearch = Kernel.PrivateConnectionService.FindConnectionIDByName(privateVaultString, ConnectionType.PasswordVaultManager);
                connection.PersonalConnectionID = connectionSearch.GetConnectionID(false);
            }

            switch (connection.CredentialConnectionID)
            {
                // This unnamed key and NoCredentialsKey select no entry, so the method returns
                // without setting a key.
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                case NoCredentialsKey:
                    break;
                // This unnamed key and PrivateCredentialKey both look up PersonalConnectionID
                // among private connections.
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    personalConnection = Kernel.PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                    break;
                case PersonalCredentialKey:
                    personalConnection = Kernel.TemplateService.CreateMyPersonalCredentials(false);
                    break;
                // A specific entry is wrapped in a new vault connection that carries a copy of its
                // credentials set to CredentialStorage, so it passes the type check below.
                case SpecificEntryKey:
                    personalConnection = new Connection();
                    personalConnection.ConnectionType = ConnectionType.PasswordVaultManager;
                    personalConnection.Credentials = connection.Credentials.Clone();
                    personalConnection.Credentials.CredentialType = CredentialResolverConnectionType.CredentialStorage;
                    break;
                case PrivateCredentialKey:
                    personalConnection = Kernel.PrivateConnectionService.FindConnection(connection.PersonalConnectionID);
                    break;
                default:
                    personalConnection = Kernel.ConnectionService.FindConnection(connection.CredentialConnectionID);
                    break;
            }

            if (personalConnection == null)
            {
                return;
            }

            // Handle nested credentials
            if (!((personalConnection?.ConnectionType == ConnectionType.PasswordVaultManager)
                && (personalConnection?.Credentials?.CredentialType == CredentialResolverConnectionType.CredentialStorage)))
            {
                // Only a PasswordVaultManager entry of CredentialStorage type supplies a private
                // key here; anything else returns.
                return;
            }

            // Saving to a string, replacing variables against the connection and loading back
            // applies the substitution throughout a fresh copy of the entry, not to the stored
            // entry.
            personalConnection = Managers.SerializationManager.LoadObjectFromString<Connection>(Managers.VariableManager.ReplaceVariables(Managers.SerializationManager.SaveObjectToString(personalConnection), connection), false);

            // An inherit override takes precedence. If the override has its own
            // CredentialsConnection, that is used directly. Otherwise a dynamic vault connection
            // is built from the override's fields and prepared in AlwaysNew mode to obtain the
            // key.
            var credOverride = Kernel.ConnectionOverrideService.GetConnectionOverride(personalConnection, OverrideMode.Inherit);
            if (credOverride != null)
            {
                if (credOverride.CredentialsConnection != null)
                {
                    var dataPrivateKey = credOverride.CredentialsConnection.Credentials.ToPrivateKey();
                    this.DataPrivateKey = dataPrivateKey;
                    return;
                }

                var dynConnection = Kernel.ConnectionService.CreateConnectionDynamicInstance(ConnectionType.PasswordVaultManager, false);

                dynConnection.CredentialConnectionID = credOverride.CredentialConnectionID;
                dynConnection.CredentialConnectionGroup = credOverride.CredentialConnectionGroup;
                dynConnection.CredentialDynamicDescription = credOverride.CredentialDynamicDescription;
                dynConnection.CredentialDynamicValue = credOverride.CredentialDynamicValue;
                dynConnection.PersonalConnectionID = credOverride.PersonalCredentialConnectionID;
                dynConnection.PamCredentialID = credOverride.PamCredentialId;
                dynConnection.PamCredentialName = credOverride.PamCredentialName;
                dynConnection.Credentials = credOverride.Credentials;

                dynConnection = Kernel.ConnectionService.Prepare(dynConnection, true, false, false, true, true, false, CredentialResolveMode.AlwaysNew);
                var dataPrivateKey2 = dynConnection.Credentials.ToPrivateKey();
                this.DataPrivateKey = dataPrivateKey2;

                return;
            }

            // Without an override, the key comes from the substituted entry's own credentials.
            var dataPrivateKey3 = personalConnection.Credentials.ToPrivateKey();
            this.DataPrivateKey = dataPrivateKey3;
        }
    }
}
