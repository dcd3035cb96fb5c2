/*
 * Static registry of the session type descriptors, and the dispatcher that routes each read or
 * write of an entry's host, credentials, private key, URL and connection string to the code for
 * that kind of entry. Credential entries go to CredentialTypeManager and folders (Group) to
 * GroupConnectionTypeManager. Data entries read their web browser fields, and any other type goes
 * to the ConnectionTypeDescriptor that Find returns. The descriptors are created once, on first
 * use, through EnsureLoaded, and connector descriptors are made lazily per descriptor and cached
 * under the same lock. A null entry or a type with no descriptor gives a neutral answer (null,
 * false, -1, None or no action), except in PrepareCustomOpen, which answers true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The session type descriptors of the program (every <see cref="ConnectionTypeDescriptor"/> class of its
    /// assembly) and the per-type reading and writing of an entry's host, credentials, private key and URL.
    /// </summary>
    public static class ConnectionTypeManager
    {
        /// <summary>
        /// Guards both the one-time loading of the descriptors and every change to the connector
        /// cache.
        /// </summary>
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Holds one connector per descriptor, filled by FindConnector. EnsureLoaded creates it
        /// just before descriptors, so it exists whenever descriptors does.
        /// </summary>
        private static Dictionary<ConnectionTypeDescriptor, IConnectionConnectorDescriptor> connectors;
        /// <summary>
        /// Null until EnsureLoaded runs; after that, the same array for the rest of the program's
        /// life.
        /// </summary>
        private static ConnectionTypeDescriptor[] descriptors;
        /// <summary>
        /// One shared instance for every document entry; it is never placed in the connectors
        /// cache.
        /// </summary>
        private static readonly IConnectionConnectorDescriptor documentConnector = new ConnectionDocumentConnectorDescriptor();

        public static ConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                EnsureLoaded();
                // Returns a copy so callers cannot replace or reorder the items of the shared
                // array.
                return descriptors.ToArray();
            }
        }

        public static bool CanLogOff(Connection connection)
        {
            var descriptor = Find(connection);
            // False when the entry is null or its type has no descriptor.
            return descriptor != null && descriptor.CanLogOff(connection);
        }

        public static ConnectionTypeDescriptor Find(Connection connection)
        {
            return connection == null ? null : Find(connection.ConnectionType, connection.ConnectionSubType);
        }

        public static ConnectionTypeDescriptor Find(ConnectionType connectionType, string connectionSubType)
        {
            EnsureLoaded();
            // An exact type and sub type match wins. Failing that, a sub type without a descriptor
            // of its own falls back to the type's descriptor with no sub type. For example, a type
            // with sub type "Y" and only a plain descriptor gets the plain one. With an empty sub
            // type there is no second search, because the first one already looked for exactly
            // that.
            return descriptors.FirstOrDefault(d => d.IsOfType(connectionType, connectionSubType))
                ?? (string.IsNullOrEmpty(connectionSubType) ? null : descriptors.FirstOrDefault(d => d.IsOfType(connectionType, string.Empty)));
        }

        /// <summary>The connector descriptor of a session type, tied to the type's descriptor.</summary>
        public static IConnectionConnectorDescriptor FindConnector(ConnectionType connectionType, string connectionSubType)
        {
            if (connectionType == ConnectionType.Document)
            {
                // Documents have no session type descriptor: their connector takes the entry's document kind.
                return documentConnector;
            }

            // A type with no descriptor gets no connector, so callers must handle null.
            var descriptor = Find(connectionType, connectionSubType);
            if (descriptor == null)
            {
                return null;
            }

            // The lookup and the Add happen under one lock, so two threads asking for the same
            // descriptor cannot both add it (Dictionary.Add would throw), and every caller gets
            // the same connector. A sub type that fell back to the plain descriptor shares that
            // descriptor's connector.
            lock (SyncRoot)
            {
                if (!connectors.TryGetValue(descriptor, out var connector))
                {
                    connector = CreateConnectorDescriptor(descriptor);
                    connectors.Add(descriptor, connector);
                }

                return connector;
            }
        }

        public static DataConnectionString GetConnectionString(Connection connection, bool applyCredentials = true)
        {
            if (connection == null)
            {
                return null;
            }

            // Credential entries are checked before the type switch and handed to
            // CredentialTypeManager.
            if (IsCredential(connection))
            {
                return CredentialTypeManager.GetConnectionString(connection);
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.GetConnectionString(connection);
                default:
                    // Null when the type has no descriptor, or when its descriptor builds no
                    // connection string, as in the base class.
                    return Find(connection)?.GetConnectionString(connection);
            }
        }

        public static int GetDefaultPort(Connection connection)
        {
            // -1 means no default port, both for an unknown type and in the base descriptor.
            return Find(connection)?.GetDefaultPort(connection) ?? -1;
        }

        /// <summary>
        /// The descriptor of any kind of entry: credential, data entry, folder, document, root or session.
        /// </summary>
        public static IConnectionTypeDescriptor GetDescriptor(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (IsCredential(connection))
            {
                return FindCredential(connection);
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.DataEntry:
                    // Data entries are described by their data entry's common type and sub type,
                    // folders by their group type, and documents by their document type. Each is
                    // read from the entry's own details object rather than its ConnectionType.
                    return DataEntryConnectionTypeManager.Find(connection.DataEntry.CommonConnectionType(), connection.DataEntry.CommonConnectionSubType());
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.Find(connection.GroupDetails.GroupType, connection.ConnectionSubType);
                case ConnectionType.Document:
                    return DocumentTypeManager.Find(connection.Document.DocumentType, connection.Document.ConnectionSubType);
                default:
                    return Find(connection.ConnectionType, connection.ConnectionSubType);
            }
        }

        /// <summary>
        /// The descriptors of the kind of entries <paramref name="connectionType"/> is (credentials, data entries,
        /// folders, documents or sessions): those the type of such an entry may be changed to.
        /// </summary>
        public static IConnectionTypeDescriptor[] GetDescriptors(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Credential:
                    return CredentialTypeManager.Descriptors;
                case ConnectionType.DataEntry:
                    return DataEntryConnectionTypeManager.Descriptors;
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.Descriptors;
                case ConnectionType.Document:
                    return DocumentTypeManager.Descriptors;
                default:
                    // Any other value yields all session descriptors.
                    return Descriptors;
            }
        }

        public static string GetHost(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHost(connection);
            }

            return Find(connection)?.GetHost(connection);
        }

        public static CredentialInfo GetHostCredentialInfo(Connection connection, bool resolving = true)
        {
            // Each part is found separately, every call locating the descriptor again. The
            // resolving flag is handed to all three getters.
            return new CredentialInfo
            {
                UserName = GetHostUserName(connection, resolving),
                Domain = GetHostDomain(connection, resolving),
                Password = GetHostPassword(connection, resolving)
            };
        }

        /// <summary>Whether opening the entry asks the user for credentials (the entry's own setting, or its credential kind's).</summary>
        public static bool GetHostHasPromptForCredentials(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            // For credential entries the answer comes from the resolver of the entry's credential
            // kind; no resolver means no prompt.
            if (IsCredential(connection))
            {
                var resolver = CredentialTypeManager.GetResolver(connection.Credentials);
                return resolver != null && resolver.HasPromptForCredentials(connection);
            }

            // Every other entry uses its own PromptCredentials setting, whatever its type.
            return connection.PromptCredentials;
        }

        public static string GetHostDomain(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            if (IsCredential(connection))
            {
                // Null when a credential entry has no Credentials object or its credential kind is
                // unknown.
                return FindCredential(connection)?.GetHostDomain(connection);
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.GetHostDomain(connection);
                case ConnectionType.DataEntry:
                    // Data entries keep their domain, password and user name in the web browser
                    // fields of their web connection.
                    return connection.AsWebConnection().WebBrowserDomain;
                default:
                    return Find(connection)?.GetHostDomain(connection);
            }
        }

        public static string GetHostPassword(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            if (IsCredential(connection))
            {
                // Only this branch and the session branch pass resolving on. Group and data entry
                // passwords are read as they are stored.
                return FindCredential(connection)?.GetHostPassword(connection, resolving);
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.GetHostPassword(connection);
                case ConnectionType.DataEntry:
                    return connection.AsWebConnection().WebBrowserPassword;
                default:
                    return Find(connection)?.GetHostPassword(connection, resolving);
            }
        }

        public static string GetHostUserName(Connection connection, bool resolving = true)
        {
            if (connection == null)
            {
                return null;
            }

            if (IsCredential(connection))
            {
                return FindCredential(connection)?.GetHostUserName(connection);
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.GetHostUserName(connection);
                case ConnectionType.DataEntry:
                    return connection.AsWebConnection().WebBrowserUserName;
                default:
                    return Find(connection)?.GetHostUserName(connection);
            }
        }

        public static string GetHostWithPort(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType == ConnectionType.Group)
            {
                return GroupConnectionTypeManager.GetHostWithPort(connection);
            }

            return Find(connection)?.GetHostWithPort(connection);
        }

        public static DataPrivateKey GetPrivateKey(Connection connection, bool applyCredentials = true)
        {
            if (connection == null)
            {
                return null;
            }

            if (IsCredential(connection))
            {
                // Credential entries read their key through CredentialTypeManager, without the
                // SupportPrivateKey check below.
                return CredentialTypeManager.GetPrivateKey(connection);
            }
            var descriptor = Find(connection);
            // A type that does not set SupportPrivateKey yields null, even if its descriptor
            // overrides GetPrivateKey.
            if (descriptor == null || !descriptor.SupportPrivateKey)
            {
                return null;
            }
            // PreparePrivateKey runs first so that the key the entry refers to is copied into its
            // settings before GetPrivateKey reads them. With applyCredentials false, the stored
            // key is read as it is.
            if (applyCredentials)
            {
                descriptor.PreparePrivateKey(connection);
            }
            return descriptor.GetPrivateKey(connection);
        }
        /// <summary>The name of the entry's type, as lists and logs show it.</summary>
        public static string GetTypeName(Connection connection)
        {
            if (connection == null)
            {
                return string.Empty;
            }

            // When no descriptor or no type name is found, the enum name of the entry's type is
            // used, so a non-null entry never gets null.
            return GetDescriptor(connection)?.TypeName(connection) ?? connection.ConnectionType.ToString();
        }

        public static string GetTypeID(ConnectionType connectionType, string connectionSubType)
        {
            var descriptor = Find(connectionType, connectionSubType);
            if (descriptor != null)
            {
                // For an unknown sub type, Find may return the plain descriptor, whose TypeID then
                // leaves the sub type out.
                return descriptor.TypeID;
            }
            // Uses the same formula as ConnectionTypeDescriptor.TypeID, so a type with no
            // descriptor still gets an id: type X with sub type Y gives "XY".
            return string.IsNullOrEmpty(connectionSubType) ? connectionType.ToString() : connectionType + connectionSubType;
        }
        public static string GetUrl(Connection connection)
        {
            // Data entries return their web browser URL without any descriptor lookup.
            if (connection?.ConnectionType == ConnectionType.DataEntry)
            {
                return connection.AsWebConnection().WebBrowserUrl;
            }

            return connection == null ? null : Find(connection)?.GetUrl(connection);
        }
        public static bool PrepareCustomOpen(Connection connection)
        {
            var descriptor = Find(connection);
            // An entry with no descriptor, a null entry included, is allowed to open.
            return descriptor == null || descriptor.PrepareCustomOpen(connection);
        }
        public static void SetHost(Connection connection, string host)
        {
            if (connection == null)
            {
                return;
            }
            if (connection.ConnectionType == ConnectionType.Group)
            {
                GroupConnectionTypeManager.SetHost(connection, host);
                return;
            }
            // A type with no descriptor ignores the host.
            Find(connection)?.SetHost(connection, host);
        }
        public static bool SetHostPassword(Connection connection, string password)
        {
            if (connection == null)
            {
                return false;
            }
            if (IsCredential(connection))
            {
                // False when the entry has no known credential kind or the kind does not store the
                // password.
                return FindCredential(connection)?.SetHostPassword(connection, password) ?? false;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return GroupConnectionTypeManager.SetHostPassword(connection, password);
                default:
                    // False for an unknown type, and for a descriptor that does not store
                    // passwords, as in the base class.
                    return Find(connection)?.SetHostPassword(connection, password) ?? false;
            }
        }

        public static void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            if (IsCredential(connection))
            {
                FindCredential(connection)?.SetHostUserName(connection, userName);
                return;
            }

            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    GroupConnectionTypeManager.SetHostUserName(connection, userName);
                    break;
                default:
                    Find(connection)?.SetHostUserName(connection, userName);
                    break;
            }
        }

        public static void SetPrivateKey(Connection connection, DataPrivateKey privateKey)
        {
            if (connection == null)
            {
                return;
            }

            if (IsCredential(connection))
            {
                CredentialTypeManager.SetPrivateKey(connection, privateKey);
                return;
            }

            // Unknown types ignore the key; so does the base descriptor.
            Find(connection)?.SetPrivateKey(connection, privateKey);
        }

        public static bool SupportFullScreen(ConnectionType connectionType, string connectionSubType)
        {
            // Unknown types report no support; the other Support methods below follow the same
            // rule.
            return Find(connectionType, connectionSubType)?.SupportFullscreen ?? false;
        }

        public static ConnectionLogCloseMode SupportLogCloseEmbedded(ConnectionType connectionType, string connectionSubType)
        {
            // Unknown types get ConnectionLogCloseMode.None, the same default the descriptor
            // constructor sets.
            return Find(connectionType, connectionSubType)?.SupportLogCloseEmbedded ?? ConnectionLogCloseMode.None;
        }

        public static ConnectionLogCloseMode SupportLogCloseExternal(ConnectionType connectionType, string connectionSubType)
        {
            return Find(connectionType, connectionSubType)?.SupportLogCloseExternal ?? ConnectionLogCloseMode.None;
        }

        public static bool SupportLogOff(ConnectionType connectionType, string connectionSubType)
        {
            return Find(connectionType, connectionSubType)?.SupportLogOff ?? false;
        }

        /// <summary>
        /// Whether a session of the type can go through a secure gateway: the type must allow it and the final
        /// connection must be one the gateway can carry (<paramref name="supportFinalConnectionOnSecureGateway"/>).
        /// </summary>
        public static bool SupportSecureGatewayUsage(ConnectionType connectionType, bool supportFinalConnectionOnSecureGateway)
        {
            // The sub type is not used: the type's descriptor without a sub type decides, whatever
            // sub type the entry has.
            var descriptor = Find(connectionType, string.Empty);
            return descriptor != null && descriptor.SupportSecureGatewayUsage && supportFinalConnectionOnSecureGateway;
        }

        public static bool SupportSessionRecording(ConnectionType connectionType, string connectionSubType)
        {
            return Find(connectionType, connectionSubType)?.SupportSessionRecording ?? false;
        }

        private static CredentialResolverConnectionTypeDescriptor FindCredential(Connection connection)
        {
            // A credential entry whose Credentials object is null has no credential descriptor.
            return connection.Credentials == null
                ? null
                : CredentialTypeManager.Find(connection.Credentials.CredentialType, connection.Credentials.ConnectionSubType);
        }

        private static bool IsCredential(Connection connection)
        {
            // CredentialResolver is another name of Credential.
            return connection.ConnectionType == ConnectionType.Credential;
        }

        /// <summary>
        /// The connector descriptor of a session type: the class named like the type descriptor with
        /// "ConnectionConnectorDescriptor" in place of "ConnectionTypeDescriptor", else the generic one.
        /// </summary>
        private static IConnectionConnectorDescriptor CreateConnectorDescriptor(ConnectionTypeDescriptor descriptor)
        {
            string name = descriptor.GetType().Name;
            const string Suffix = "ConnectionTypeDescriptor";
            // For a class named FooConnectionTypeDescriptor, the connector sought is
            // FooConnectionConnectorDescriptor. A class name without that suffix gets the
            // connector suffix appended to the whole name.
            string connectorName = (name.EndsWith(Suffix, StringComparison.Ordinal) ? name.Substring(0, name.Length - Suffix.Length) : name)
                + "ConnectionConnectorDescriptor";

            var type = TypeDescriptorRegistry.Types.FirstOrDefault(t => t.Name == connectorName && typeof(IConnectionConnectorDescriptor).IsAssignableFrom(t));
            // GetConstructor with EmptyTypes finds only a public parameterless constructor. A
            // matching class without one, or no matching class at all, gets the generic
            // ConnectionConnectorDescriptor.
            IConnectionConnectorDescriptor connector = type != null && type.GetConstructor(Type.EmptyTypes) != null
                ? (IConnectionConnectorDescriptor)Activator.CreateInstance(type)
                : new ConnectionConnectorDescriptor();
            // Ties the connector to the descriptor passed in.
            connector.Descriptor = descriptor;
            return connector;
        }

        private static void EnsureLoaded()
        {
            // Fast path that skips the lock once loading is done.
            if (descriptors != null)
            {
                return;
            }

            lock (SyncRoot)
            {
                // Checked again under the lock so that only the first thread creates the
                // descriptors. Connectors is set before descriptors because the fast path tests
                // only descriptors.
                if (descriptors == null)
                {
                    connectors = new Dictionary<ConnectionTypeDescriptor, IConnectionConnectorDescriptor>();
                    // The descriptors come from TypeDescriptorRegistry and are never reloaded
                    // after this.
                    descriptors = TypeDescriptorRegistry.CreateDescriptors<ConnectionTypeDescriptor>();
                }
            }
        }
    }
}
