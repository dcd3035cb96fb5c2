/*
 * Base class for session type descriptors. It holds the flags that say what a type supports, and
 * the virtual accessors through which an entry's host, port, credentials, private key and
 * connection string are read and written. The base accessors treat the entry's Url as its host and
 * return null, -1, empty or nothing for the rest, so each session type overrides what its entries
 * actually store. The URL getters call one another in a chain (GetUrl, GetHostUrlMain, GetHostUrl,
 * GetHost), so overriding a lower link changes every getter above it. ConnectionTypeManager picks
 * a descriptor through IsOfType and calls these members; GetOpenedConnectionsFromProcess serves
 * derived types whose sessions run in an outside program.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Core.Graphics;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Describes one session type (RDP, SSH, FTP, ...): its name and icon, what it supports, and how the host,
    /// credentials, port and private key of an entry of that type are read and written. Each session type derives
    /// from it; <see cref="ConnectionTypeManager"/> finds them all in the program's assembly.
    /// </summary>
    public abstract class ConnectionTypeDescriptor : BaseDescriptor, IConnectionTypeDescriptor, ITypeDescriptor, IImageItem, IComparable
    {
        /// <summary>
        /// Cache for IsSupported: null until the first read, then the answer SupportManager gave,
        /// kept for the descriptor's lifetime.
        /// </summary>
        private bool? isSupported;

        /// <summary>
        /// Sets the defaults every type starts with: a remote connection that can run externally,
        /// be opened and use credentials and the credential repository. Every other Support flag
        /// stays false, both log-close modes are None, and SupportedApplications is an empty array
        /// rather than null. A derived constructor can change these after this one has run.
        /// </summary>
        protected ConnectionTypeDescriptor(string name, ConnectionType connectionType, string svgName)
        {
            this.Name = name;
            this.ConnectionType = connectionType;
            this.SvgName = svgName;
            this.ConnectionCategory = ConnectionCategory.RemoteConnection;
            this.SupportExternal = true;
            this.SupportOpen = true;
            this.SupportCredentials = true;
            this.SupportCredentialRepository = true;
            this.SupportLogCloseEmbedded = ConnectionLogCloseMode.None;
            this.SupportLogCloseExternal = ConnectionLogCloseMode.None;
            this.SupportedApplications = new string[0];
        }

        #region Properties

        /// <summary>Where the outside programs of the type are looked for (see <see cref="InstallationPathInfo"/>).</summary>
        public List<InstallationPathInfo> InstallationPathInfoList { get; } = new List<InstallationPathInfo>();

        /// <summary>The application used to open the session, when the type runs an outside program.</summary>
        public string Application { get; protected set; }

        public ConnectionCategory ConnectionCategory { get; set; }

        public ConnectionRemoteConnectionCategory ConnectionSubCategory { get; set; }

        public string[] ConnectionSubTypeValues => new string[0];

        public ConnectionType ConnectionType { get; }

        public virtual string DefaultOS => null;

        public string DisplayName => this.Name;

        public IImage Image => this.DefaultSmallImage;

        public override ImagePaletteType ImagePaletteType => ImagePaletteType.Session;

        public bool IsDeprecated { get; protected set; }

        public bool IsExcludedFromFree { get; set; }

        public bool IsGeneral { get; set; }

        public bool IsMisc { get; set; }

        /// <summary>
        /// The first read calls SupportManager.IsSupported and stores the result through the
        /// assignment inside the cast. Every later read returns the stored value, so a later change
        /// in SupportManager's answer is not seen.
        /// </summary>
        public bool IsSupported => this.isSupported ?? (bool)(this.isSupported = SupportManager.IsSupported(this));

        /// <summary>
        /// True only for the Root and Group connection types, whatever the sub type.
        /// </summary>
        public bool IsSystem => this.ConnectionType == ConnectionType.Root || this.ConnectionType == ConnectionType.Group;

        public virtual string[] Keywords => new string[0];

        /// <summary>
        /// Both the type and SubType are passed to NameIDManager, so the sub type takes part in the
        /// id.
        /// </summary>
        public override string NameID => NameIDManager.GetNameID(this.ConnectionType, this.SubType);

        /// <summary>Sub-templates offered under this type in the new-entry window (e.g. FTP with FileZilla).</summary>
        public virtual ConnectionSubTemplateDescriptor[] SubTemplateDescriptors => new ConnectionSubTemplateDescriptor[0];

        /// <summary>
        /// Empty means no sub type. IsOfType and TypeID both treat null and empty alike.
        /// </summary>
        public virtual string SubType => string.Empty;

        public bool SupportAfterDisconnectEvent { get; set; }

        public bool SupportBuiltIn { get; set; }

        public bool SupportConnectionOverrides { get; set; }

        public bool SupportCredentialRepository { get; set; }

        public bool SupportCredentials { get; set; }

        public string[] SupportedApplications { get; set; }

        public bool SupportEmbedded { get; set; }

        public bool SupportExternal { get; set; }

        public bool SupportFullscreen { get; set; }

        public ConnectionLogCloseMode SupportLogCloseEmbedded { get; set; }

        public ConnectionLogCloseMode SupportLogCloseExternal { get; set; }

        public bool SupportLogOff { get; set; }

        public bool SupportNetworkScan { get; set; }

        public bool SupportNoCredentialLogon { get; set; }

        public bool SupportOpen { get; set; }

        public bool SupportPAMCredential { get; set; }

        public bool SupportParentHypervisorHost { get; set; }

        public bool SupportPing { get; set; }

        public bool SupportPreConnect { get; set; }

        public bool SupportPrivateKey { get; set; }

        public bool SupportReconnectEmbedded { get; set; }

        public bool SupportRunAs { get; set; }

        public bool SupportSecureGatewayUsage { get; set; }

        public bool SupportSessionRecording { get; set; }

        /// <summary>
        /// Gives the enum name alone when there is no sub type, or else the enum name with SubType
        /// appended and no separator. For example, a type named X with sub type Y gives "XY".
        /// </summary>
        public string TypeID => string.IsNullOrEmpty(this.SubType) ? this.ConnectionType.ToString() : this.ConnectionType + this.SubType;

        public object TypeValue => this.ConnectionType;

        #endregion

        #region Methods

        public static ConnectionType ToConnectionType(object connectionTypeValue)
        {
            // Any value that is not a ConnectionType, null included, gives
            // default(ConnectionType), the enum's zero value, rather than an error.
            return connectionTypeValue is ConnectionType connectionType ? connectionType : default(ConnectionType);
        }

        /// <summary>Applies the sub-template with the given id (see <see cref="SubTemplateDescriptors"/>) to a new entry.</summary>
        public void ApplySubTemplate(Connection connection, string subTemplateId)
        {
            // A null entry or an empty id leaves the entry unchanged.
            if (connection == null || string.IsNullOrEmpty(subTemplateId))
            {
                return;
            }

            // The id is matched ignoring case and the first match wins. When no sub-template has
            // that id, nothing is applied.
            this.SubTemplateDescriptors.FirstOrDefault(t => string.Equals(t.SubTemplateId, subTemplateId, StringComparison.OrdinalIgnoreCase))?.Apply(connection);
        }

        public virtual bool CanLogOff(Connection connection)
        {
            // Needs both the type flag and a non-null entry; derived types may add conditions of
            // their own.
            return this.SupportLogOff && connection != null;
        }

        public virtual int CompareTo(object obj)
        {
            // Descriptors sort by Name, ignoring case under the current culture. Anything that is
            // not a descriptor, null included, gets -1, so this descriptor sorts before it.
            return obj is ConnectionTypeDescriptor other ? string.Compare(this.Name, other.Name, StringComparison.CurrentCultureIgnoreCase) : -1;
        }

        public virtual void CultureChanged()
        {
        }

        public virtual DataConnectionString GetConnectionString(Connection connection)
        {
            return null;
        }

        public virtual int GetDefaultPort(Connection connection)
        {
            // -1 means no default port. Because GetHostWithPort only hides ports above zero, a
            // real port never equals it.
            return -1;
        }

        public virtual string GetHost(Connection connection)
        {
            return connection?.Url;
        }

        public CredentialInfo GetHostCredentialInfo(Connection connection, bool resolving = true)
        {
            // Each part goes through its own virtual getter, so overriding GetHostUserName,
            // GetHostDomain or GetHostPassword in a derived type changes this result too. The
            // resolving flag reaches only the password getter.
            return new CredentialInfo
            {
                UserName = this.GetHostUserName(connection),
                Domain = this.GetHostDomain(connection),
                Password = this.GetHostPassword(connection, resolving)
            };
        }

        public virtual string GetHostDomain(Connection connection)
        {
            return null;
        }

        public virtual string GetHostPassword(Connection connection, bool resolving = true)
        {
            return null;
        }

        /// <summary>
        /// -1 means the entry stores no port; GetHostWithPort treats any value of zero or below
        /// that way.
        /// </summary>
        public virtual int GetHostPort(Connection connection)
        {
            return -1;
        }

        public virtual string GetHostUrl(Connection connection)
        {
            return this.GetHost(connection);
        }

        public virtual string GetHostUrlMain(Connection connection)
        {
            return this.GetHostUrl(connection);
        }

        public virtual string GetHostUserName(Connection connection)
        {
            return null;
        }

        /// <summary>The host followed by ":port" when the entry has a port other than the type's default.</summary>
        public virtual string GetHostWithPort(Connection connection)
        {
            string host = this.GetHost(connection);
            int port = this.GetHostPort(connection);
            // Returns the host unchanged when it is empty, when no port is known (zero or below,
            // such as the base -1), or when the port equals the type's default. For example, with
            // a default of 22, an entry on port 22 shows only its host, while one on port 2222
            // goes through BuildHost.
            if (string.IsNullOrEmpty(host) || port <= 0 || port == this.GetDefaultPort(connection))
            {
                return host;
            }

            return BusinessHelper.BuildHost(host, port);
        }

        /// <summary>
        /// The sub type is not used: every sub type gets the descriptor's default large image.
        /// </summary>
        public Image GetLargeImage(string connectionSubType)
        {
            return this.DefaultLargeImage;
        }

        public virtual OpenedConnection[] GetOpenedConnections()
        {
            return new OpenedConnection[0];
        }

        /// <summary>The parameter shown in lists for an entry of this type (a command, a URL, ...).</summary>
        public virtual string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public virtual Connection GetParentHypervisorHost(Connection connection)
        {
            return null;
        }

        public virtual DataPrivateKey GetPrivateKey(Connection connection)
        {
            return null;
        }

        /// <summary>
        /// The sub type is not used: every sub type gets the descriptor's default small image.
        /// </summary>
        public Image GetSmallImage(string connectionSubType)
        {
            return this.DefaultSmallImage;
        }

        public virtual string[] GetSubModes()
        {
            return new string[0];
        }

        public virtual string GetUrl(Connection connection)
        {
            return this.GetHostUrlMain(connection);
        }

        public virtual bool IsOfType(ConnectionType connectionType, string connectionSubType)
        {
            // Sub types are compared ignoring case, with null counted as empty, so a descriptor
            // without a sub type matches an entry whose sub type is null or "".
            return this.ConnectionType == connectionType
                && string.Equals(StringUtils.NullToEmpty(this.SubType), StringUtils.NullToEmpty(connectionSubType), StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOfType(object connectionType, string connectionSubType)
        {
            // A value that is not a ConnectionType never matches.
            return connectionType is ConnectionType type && this.IsOfType(type, connectionSubType);
        }

        public virtual bool PrepareCustomOpen(Connection connection)
        {
            // The base type has nothing to prepare and reports success, which lets
            // ConnectionTypeManager go on opening the entry.
            return true;
        }

        /// <summary>Copies the private key an entry refers to (linked credential, personal key) into its own settings.</summary>
        public virtual void PreparePrivateKey(Connection connection)
        {
        }

        public virtual void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
        }

        public virtual void SetHost(Connection connection, string host)
        {
            // A null entry is ignored; otherwise the host replaces the entry's Url.
            if (connection != null)
            {
                connection.Url = host;
            }
        }

        public virtual void SetHostDomain(Connection connection, string domain)
        {
        }

        public virtual bool SetHostPassword(Connection connection, string password)
        {
            return false;
        }

        public virtual void SetHostPort(Connection connection, int port)
        {
        }

        public virtual void SetHostUrl(Connection connection, string url)
        {
            this.SetHost(connection, url);
        }

        public virtual void SetHostUserName(Connection connection, string userName)
        {
        }

        public virtual void SetHostWithPort(Connection connection, string host)
        {
            // The port is cut off before the host is stored, then read from the same input. When
            // the input carries no port above zero, SetHostPort is not called and the entry keeps
            // the port it had. The base SetHostPort does nothing, so only types that override it
            // store the port.
            this.SetHost(connection, BusinessHelper.TrimPort(host));
            int port = BusinessHelper.ExtractPort(host);
            if (port > 0)
            {
                this.SetHostPort(connection, port);
            }
        }

        public virtual void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
        {
        }

        public virtual bool SupportEmbeddedInSubMode(int subMode)
        {
            // The base class ignores subMode and answers with the type-wide flag.
            return this.SupportEmbedded;
        }

        public virtual bool SupportExternalInSubMode(int subMode)
        {
            return this.SupportExternal;
        }

        public override string ToString()
        {
            return this.Name;
        }

        public virtual Connection TransformBeforeConnect(Connection connection)
        {
            // The base class hands back the same entry, not a copy.
            return connection;
        }

        public virtual string TypeName(Connection connection)
        {
            return this.Name;
        }

        /// <summary>
        /// The sessions of this type that run outside the program: those opened entries whose program
        /// (<paramref name="processName"/>) is still running.
        /// </summary>
        protected OpenedConnection[] GetOpenedConnectionsFromProcess(params string[] processNames)
        {
            var processes = new List<Process>();
            // A null list of names counts as no names.
            foreach (string processName in processNames ?? new string[0])
            {
                try
                {
                    // Each name is looked up on its own, so a failure for one name does not stop
                    // the others.
                    processes.AddRange(Process.GetProcessesByName(processName));
                }
                catch (InvalidOperationException)
                {
                    // The process list cannot be read: no session of this program is counted.
                }
            }

            // When none of the named programs is running, no session is reported. The process list
            // is empty here, so there is nothing to dispose.
            if (processes.Count == 0)
            {
                return new OpenedConnection[0];
            }

            // A null list from the service counts as no opened entries.
            var opened = Kernel.OpenedConnectionService.OpenedConnections ?? new OpenedConnection[0];
            var result = new List<OpenedConnection>();
            foreach (var openedConnection in opened)
            {
                // Each opened entry is looked up by id. One that is no longer found, or that has
                // another type or sub type, is left out. Which process is running plays no part
                // beyond at least one being found.
                var connection = Kernel.ConnectionService.FindConnection(openedConnection.ConnectionID);
                if (connection != null && this.IsOfType(connection.ConnectionType, connection.ConnectionSubType))
                {
                    result.Add(openedConnection);
                }
            }

            // The Process objects only show whether any program runs, so they are disposed once
            // the result is built.
            foreach (var process in processes)
            {
                process.Dispose();
            }

            return result.ToArray();
        }

        #endregion
    }
}
