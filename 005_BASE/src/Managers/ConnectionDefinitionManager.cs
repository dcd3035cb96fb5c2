/*
 * Sorts entries into families by their ConnectionType alone, and every predicate returns false for
 * a null entry. Most checks compare against one or two types. IsSessionType works the other way
 * round: any type missing from the notSessionTypes set counts as a session. Some predicates build
 * on others: IsDataEntryType calls IsCredentialType, and IsSessionType calls IsVPNType and
 * IsPlaylistType when asked to include everything. The only state is that read-only set, so calls
 * need no order.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>The families of entry kinds: sessions, folders, credentials, data entries, documents, contacts, ...</summary>
    public static class ConnectionDefinitionManager
    {
        /// <summary>
        /// This is an exclusion list. Any ConnectionType not listed here is treated as a session by
        /// IsSessionType, so a new non-session kind has to be added here or it will count as one.
        /// VPN, PlayList and PlaySession are listed, but IsSessionType lets them back in when
        /// includeAll is set.
        /// </summary>
        private static readonly HashSet<ConnectionType> notSessionTypes = new HashSet<ConnectionType>
        {
            ConnectionType.None, ConnectionType.Group, ConnectionType.Credential, ConnectionType.DataEntry, ConnectionType.Document,
            ConnectionType.Contact, ConnectionType.VPN, ConnectionType.Sync, ConnectionType.SessionTool, ConnectionType.SessionScriptTool,
            ConnectionType.Dashboard, ConnectionType.VirtualFolder, ConnectionType.Shortcut, ConnectionType.Root, ConnectionType.SecureGroup,
            ConnectionType.MultiGroup, ConnectionType.PlayList, ConnectionType.PlaySession, ConnectionType.InventoryReport, ConnectionType.Report,
            ConnectionType.IndexerEntry, ConnectionType.IndexerFolders, ConnectionType.GroupCredentialResolver, ConnectionType.OTP,
            ConnectionType.PasswordLink, ConnectionType.VaultAccount, ConnectionType.FilteredView, ConnectionType.Link,
            ConnectionType.ConnectionString, ConnectionType.InternetConnectivity, ConnectionType.RemoteSessionLogging
        };

        /// <summary>The vault that entries without one belong to.</summary>
        public static Guid DefaultRepositoryID => Guid.Empty;

        /// <summary>The id of the credential entry the entry uses (empty when none).</summary>
        public static string GetCredentialConnectionId(Connection connection)
        {
            // A null entry and a null CredentialConnectionID both give an empty string, so callers
            // can test the result with string.IsNullOrEmpty alone.
            return connection?.CredentialConnectionID ?? string.Empty;
        }

        /// <summary>An application tool (a session tool that starts a local program).</summary>
        public static bool IsApplicationTool(Connection connection, bool includeAll = false)
        {
            return connection != null && connection.ConnectionType == ConnectionType.SessionTool;
        }

        public static bool IsContactType(Connection connection, bool includeAll = false)
        {
            return connection != null && connection.ConnectionType == ConnectionType.Contact;
        }

        /// <summary>A credential entry; with <paramref name="includeDataEntryCredential"/>, also a data entry holding a credential.</summary>
        public static bool IsCredentialType(Connection connection, bool includeDataEntryCredential = false)
        {
            if (connection == null)
            {
                return false;
            }

            // GroupCredentialResolver counts as a credential without needing
            // includeDataEntryCredential.
            if (connection.ConnectionType == ConnectionType.Credential || connection.ConnectionType == ConnectionType.GroupCredentialResolver)
            {
                return true;
            }

            // connection.DataEntry is read only when the flag is set and the type is DataEntry,
            // because && stops at the first false test.
            return includeDataEntryCredential && connection.ConnectionType == ConnectionType.DataEntry
                && connection.DataEntry.CommonConnectionType() == DataEntryConnectionType.Credential;
        }

        /// <summary>A data entry; with <paramref name="includeAll"/>, also a credential entry.</summary>
        public static bool IsDataEntryType(Connection connection, bool includeAll = false)
        {
            if (connection == null)
            {
                return false;
            }

            // IsCredentialType is called here without its flag, so a data entry holding a
            // credential adds nothing. For example, a Credential entry gives true with includeAll
            // and false without it, and a DataEntry gives true either way.
            return connection.ConnectionType == ConnectionType.DataEntry || (includeAll && IsCredentialType(connection));
        }

        public static bool IsDocumentType(Connection connection, bool includeAll = false)
        {
            return connection != null && connection.ConnectionType == ConnectionType.Document;
        }

        /// <summary>A folder; with <paramref name="includeAll"/>, also the other folder kinds (secure, multi, virtual).</summary>
        public static bool IsGroupType(Connection connection, bool includeAll = false)
        {
            if (connection == null)
            {
                return false;
            }

            // For example, a SecureGroup gives false unless includeAll is true, and any non-folder
            // type gives false.
            switch (connection.ConnectionType)
            {
                case ConnectionType.Group:
                    return true;
                case ConnectionType.SecureGroup:
                case ConnectionType.MultiGroup:
                case ConnectionType.VirtualFolder:
                    return includeAll;
                default:
                    return false;
            }
        }

        public static bool IsPlaylistType(Connection connection, bool includeAll = false)
        {
            return connection != null && (connection.ConnectionType == ConnectionType.PlayList || connection.ConnectionType == ConnectionType.PlaySession);
        }

        public static bool IsSessionScriptToolType(Connection connection, bool includeAll = false)
        {
            // SessionTool also matches here, so every entry that IsApplicationTool accepts is
            // accepted here too.
            return connection != null && (connection.ConnectionType == ConnectionType.SessionScriptTool || connection.ConnectionType == ConnectionType.SessionTool);
        }

        /// <summary>A session (something opened on a host); with <paramref name="includeAll"/>, also VPNs and play lists.</summary>
        public static bool IsSessionType(Connection connection, bool includeAll = false)
        {
            if (connection == null)
            {
                return false;
            }

            // The test is a set lookup. A type absent from the set, such as a protocol session,
            // returns true whatever includeAll is.
            if (!notSessionTypes.Contains(connection.ConnectionType))
            {
                return true;
            }

            // For example, a VPN entry with includeAll gives true, while a Group with includeAll
            // gives false because neither helper matches it.
            return includeAll && (IsVPNType(connection) || IsPlaylistType(connection));
        }

        public static bool IsSyncType(Connection connection, bool includeAll = false)
        {
            return connection != null && connection.ConnectionType == ConnectionType.Sync;
        }

        public static bool IsVPNType(Connection connection, bool includeAll = false)
        {
            return connection != null && connection.ConnectionType == ConnectionType.VPN;
        }
    }
}
