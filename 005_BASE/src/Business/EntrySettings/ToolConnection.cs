using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Session tool settings of an entry and the credentials its remote tools use: <see cref="Connection.Tools"/>.
    /// </summary>
    public class ToolConnection : BaseEntrySettings
    {
        private ToolCredentialSettings iloCredentials = new ToolCredentialSettings();

        private ToolCredentialSettings spiceworksCredentials = new ToolCredentialSettings();

        /// <summary>Kind of session tool (session tool entries).</summary>
        public SessionToolConnectionType ConnectionType { get; set; }

        public string ConnectionSubType { get; set; }

        // Credentials of the tools
        public ToolCredentialSource CredentialSource { get; set; } = ToolCredentialSource.Connection;

        public string CredentialConnectionID { get; set; }

        public string CredentialConnectionGroup { get; set; }

        public string CredentialDynamicValue { get; set; }

        public string PersonalConnectionID { get; set; }

        public string UserName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        // Intel AMT
        public bool IntelAMTIsSupported { get; set; }

        public string IntelAMTCredentialConnectionID { get; set; }

        public string IntelAMTKVMCredentialConnectionID { get; set; }

        public ToolCredentialSettings ILOCredentials
        {
            get => iloCredentials;
            set => iloCredentials = value ?? new ToolCredentialSettings();
        }

        public ToolCredentialSettings SpiceworksCredentials
        {
            get => spiceworksCredentials;
            set => spiceworksCredentials = value ?? new ToolCredentialSettings();
        }

        // Credentials resolved for the $TOOL_...$ variables of this session; not stored.
        [XmlIgnore]
        [JsonIgnore]
        public string PreparedUserName { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string PreparedDomain { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public string PreparedPassword { get; set; }
    }

    /// <summary>
    /// Credentials used by one remote tool of an entry (iLO, Spiceworks...).
    /// </summary>
    public class ToolCredentialSettings : BaseEntrySettings
    {
        /// <summary>ID of the credential entry the tool logs in with.</summary>
        public string CredentialConnectionID { get; set; }
    }
}
