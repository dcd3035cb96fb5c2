using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A kind of credential entry (user name and password, private key, external vault, ...): it makes the resolver
    /// that turns the entry into credentials, and reads and writes the entry's own user name, domain and password.
    /// </summary>
    public abstract class CredentialResolverConnectionTypeDescriptor : EntryTypeDescriptor<CredentialResolverConnectionType>
    {
        protected CredentialResolverConnectionTypeDescriptor(string name, CredentialResolverConnectionType connectionType, string svgName)
            : base(name, connectionType, svgName)
        {
            // Indirect unless a subclass sets Direct in its own constructor, which runs after this
            // one.
            this.Category = CredentialCategory.Indirect;
        }

        public CredentialCategory Category { get; protected set; }

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Credential;

        /// <summary>
        /// Name and type IDs come from the managers, keyed by connection type and sub-type, not
        /// from the display name.
        /// </summary>
        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        public override bool SupportCredentials => true;

        public override string TypeID => CredentialTypeManager.GetTypeID(this.ConnectionType, this.SubType);

        public static CredentialResolverConnectionType ToCredentialResolverConnectionType(object connectionTypeValue)
        {
            // Any other value, null included, maps to the enum's zero value instead of throwing.
            return connectionTypeValue is CredentialResolverConnectionType type ? type : default(CredentialResolverConnectionType);
        }

        /// <summary>Lets the user pick the dynamic value (e.g. an account of a vault) for an entry that uses the credential; null when the kind has no such choice.</summary>
        public virtual CredentialDynamicParameterBrowseResult BrowseDynamicValue(Connection connection, Connection credential, string credentialDynamicValue, string credentialDynamicDescription)
        {
            return null;
        }

        /// <summary>The resolver that gives the credentials of a credential entry of this kind.</summary>
        public abstract CredentialResolver CreateResolver(CredentialsConnection credentialConnection);

        public virtual string GetHostDomain(Connection connection)
        {
            // Null when the entry or its Credentials are null; these getters do not throw for a
            // missing entry.
            return connection?.Credentials?.Domain;
        }

        public virtual string GetHostPassword(Connection connection, bool resolving = true)
        {
            return connection?.Credentials?.Password;
        }

        public virtual string GetHostUserName(Connection connection)
        {
            return connection?.Credentials?.UserName;
        }

        public virtual void SetHostDomain(Connection connection, string domain)
        {
            // Does nothing when there are no credentials to write to, and the caller is not told.
            if (connection?.Credentials != null)
            {
                connection.Credentials.Domain = domain;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one reports whether the password was stored: false when
        /// the entry has no Credentials.
        /// </summary>
        public virtual bool SetHostPassword(Connection connection, string password)
        {
            if (connection?.Credentials == null)
            {
                return false;
            }

            connection.Credentials.Password = password;
            return true;
        }

        public virtual void SetHostUserName(Connection connection, string userName)
        {
            if (connection?.Credentials != null)
            {
                connection.Credentials.UserName = userName;
            }
        }

        /// <summary>Whether entries using this credential can name a dynamic value (account, key) within it.</summary>
        public virtual bool SupportCredentialDynamicValue(Connection credential)
        {
            return false;
        }
    }
}
