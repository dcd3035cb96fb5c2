using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of an entry replaced for one user (user override, kept in the data source) or for this installation
    /// (local override, kept in the user's configuration folder): the credential link of the entry and its credentials.
    /// </summary>
    [Serializable]
    public partial class BaseConnectionOverride
    {
        /// <summary>The entry whose settings are overridden.</summary>
        public Guid ConnectionID { get; set; }

        [DefaultValue("")]
        public string CredentialConnectionID { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CredentialConnectionGroup { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CredentialDynamicDescription { get; set; } = string.Empty;

        [DefaultValue("")]
        public string CredentialDynamicValue { get; set; } = string.Empty;

        [DefaultValue("")]
        public string PersonalCredentialConnectionID { get; set; } = string.Empty;

        [DefaultValue("")]
        public string PamCredentialId { get; set; } = string.Empty;

        [DefaultValue("")]
        public string PamCredentialName { get; set; } = string.Empty;

        /// <summary>The credentials embedded in the override (user name, password, private key...).</summary>
        public CredentialsConnection Credentials { get; set; }

        /// <summary>A credential entry held by the override itself; when set it gives the credentials.</summary>
        public Connection CredentialsConnection { get; set; }

        /// <summary>True when the override changes the credentials of the entry.</summary>
        [XmlIgnore]
        public bool HasCredentials =>
            this.CredentialsConnection != null
            || !string.IsNullOrEmpty(this.CredentialConnectionID)
            || !string.IsNullOrEmpty(this.PersonalCredentialConnectionID)
            || !string.IsNullOrEmpty(this.PamCredentialId)
            || (this.Credentials != null && !this.Credentials.IsEmptyEmbeddedCredentials);

        /// <summary>Takes the credential settings of an entry (the override being edited from that entry).</summary>
        public static BaseConnectionOverride FromConnection(Connection connection)
        {
            return new BaseConnectionOverride
            {
                ConnectionID = connection.ID,
                CredentialConnectionID = connection.CredentialConnectionID ?? string.Empty,
                CredentialConnectionGroup = connection.CredentialConnectionGroup ?? string.Empty,
                CredentialDynamicDescription = connection.CredentialDynamicDescription ?? string.Empty,
                CredentialDynamicValue = connection.CredentialDynamicValue ?? string.Empty,
                PersonalCredentialConnectionID = connection.PersonalConnectionID ?? string.Empty,
                PamCredentialId = connection.PamCredentialID ?? string.Empty,
                PamCredentialName = connection.PamCredentialName ?? string.Empty,
                Credentials = connection.Credentials?.Clone(),
            };
        }

        /// <summary>Writes the overridden settings into an entry (a copy being prepared for use).</summary>
        public void Apply(Connection connection, bool applyCredentials)
        {
            if (connection == null || !applyCredentials || !this.HasCredentials)
            {
                return;
            }

            if (this.CredentialsConnection != null)
            {
                connection.CredentialConnectionID = string.Empty;
                connection.Credentials = this.CredentialsConnection.Credentials?.Clone();
                return;
            }

            connection.CredentialConnectionID = this.CredentialConnectionID;
            connection.CredentialConnectionGroup = this.CredentialConnectionGroup;
            connection.CredentialDynamicDescription = this.CredentialDynamicDescription;
            connection.CredentialDynamicValue = this.CredentialDynamicValue;
            connection.PersonalConnectionID = this.PersonalCredentialConnectionID;
            connection.PamCredentialID = this.PamCredentialId;
            connection.PamCredentialName = this.PamCredentialName;
            if (this.Credentials != null)
            {
                connection.Credentials = this.Credentials.Clone();
            }
        }

        public BaseConnectionOverride Clone()
        {
            var clone = (BaseConnectionOverride)this.MemberwiseClone();
            clone.Credentials = this.Credentials?.Clone();
            clone.CredentialsConnection = this.CredentialsConnection?.Clone();
            return clone;
        }
    }
}
