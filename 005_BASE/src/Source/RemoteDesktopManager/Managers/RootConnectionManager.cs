/*
 * Holds the single root connection for the current data source in static state, and decides
 * whether the user may add items under it or edit it. The root is created lazily: reading
 * RootConnection calls EnsureRootConnectionExists, which builds a fresh root through
 * InitRootConnection and marks it new. The next Save then adds that root to the data source
 * instead of updating it. Writes to the shared field go through one lock, and the permission
 * properties check the field first so they never trigger creation.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Exceptions;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RootConnectionManager
    {
        public static readonly string DEFAULT_ROOT_NAME = "[Root]";

        private static readonly object rootConnectionLock = new object();
        /// <summary>
        /// True while the held root was created here and not yet stored. Save clears it after
        /// adding, and assigning RootConnection resets it.
        /// </summary>
        private static bool isNew = false;

        private static Connection rootConnection = null;

        public static bool CanAddInRoot
        {
            get
            {
                if (!ConnectionService.IsReadyOrOffline)
                {
                    return false;
                }

                // A private data source allows adding in the root before any security or
                // permission check runs.
                if (PrivateConnectionService.IsCurrent)
                {
                    return true;
                }

                if (SecurityManager.CustomSecurity.DenyAddInRoot && ConnectionService.DataSourceSettings.UseLegacySecurity)
                {
                    return false;
                }

                // HasRootConnection is checked before RootConnection, so with no root loaded the
                // getter's lazy creation is never reached and the result is false.
                return SecurityManager.AllowAdd && HasRootConnection &&
                    SecurityRoleManager.HasAccess(RootConnection, SecurityRoleRight.Add) &&
                    SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.AddConnection);
            }
        }

        public static bool CanEditRoot
        {
            get
            {
                // The same short-circuit applies here: HasRootConnection guards the RootConnection
                // read, so checking edit rights never creates a root.
                return DataSourceService.IsReadyOrOffline && SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.EditRoot) && HasRootConnection && SecurityManager.EnableEdit(RootConnection);
            }
        }

        public static bool HasCredentialRoot
        {
            get
            {
                if (rootConnection == null)
                {
                    return false;
                }
                // Counts as having credentials when the root links a credential connection or
                // carries its own user name or password.
                return !string.IsNullOrEmpty(rootConnection.CredentialConnectionID) || !string.IsNullOrEmpty(rootConnection.Root.UserName) || !string.IsNullOrEmpty(rootConnection.Root.Password);
            }
        }

        public static bool HasRootConnection
        {
            get { return rootConnection != null; }
        }

        public static bool IsShortcutAllowed
        {
            get { return true; }
        }

        public static Connection RootConnection
        {
            get
            {
                EnsureRootConnectionExists();

                return rootConnection;
            }
            set
            {
                // Assigning the same object does nothing, and a connection that is not of the root
                // type is ignored without error; null is accepted and clears the root.
                if (value == rootConnection)
                {
                    return;
                }

                if (value != null && value.ConnectionType != ConnectionType.RootConnection)
                {
                    return;
                }

                isNew = false;

                lock (rootConnectionLock)
                {
                    rootConnection = value;
                }
            }
        }

        public static void Clear()
        {
            // Only the reference is dropped; isNew keeps its current value.
            lock (rootConnectionLock)
            {
                rootConnection = null;
            }
        }

        public static void EnsureRootConnectionExists()
        {
            if (rootConnection == null)
            {
                // When the data source cannot create roots on the fly, a missing root throws on a
                // development computer and is only logged elsewhere; a new root is then created
                // anyway.
                if (!DataSourceService.DataSource.SupportDynamicRootCreation)
                {
                    if (SystemService.IsDevelopmentComputer)
                    {
                        throw new RootException("Root is empty!");
                    }
                    LogManager.LogDebug("Root is empty!", DebugLevel.Debug);
                }

                InitRootConnection();
            }
        }

        public static void Save(Connection connection)
        {
            lock (rootConnectionLock)
            {
                // The field keeps a copy, and an empty repository ID is filled with the default on
                // that copy. The caller's own connection object is the one added or saved below.
                rootConnection = connection.Copy(null);
                if (string.IsNullOrEmpty(rootConnection.RepositoryID))
                {
                    rootConnection.RepositoryID = ConnectionDefinitionManager.DefaultRepositoryID.ToString();
                }

                if (isNew)
                {
                    ConnectionService.AddConnection(ConnectionService.DataSource, connection);
                    isNew = false;
                }
                else
                {
                    ConnectionService.SaveConnection(ConnectionService.DataSource, connection, null, ConnectionDataSourceDestination.LocalFileSystem);
                }
            }
        }

        public static void InitRootConnection()
        {
            lock (rootConnectionLock)
            {
                isNew = true;
                rootConnection = Connection.CreateRoot();
            }
        }
        public static Connection CreateNoneRootConnection()
        {
            var root = Connection.CreateRoot();
            // Builds one permission per SecurityRoleDataSourceRight value, each overridden to
            // Allow. The result is returned without becoming the held root.
            root.Root.Permissions = ((SecurityRoleDataSourceRight[])Enum.GetValues(typeof(SecurityRoleDataSourceRight))).Cast<SecurityRoleDataSourceRight>().Select((SecurityRoleDataSourceRight roleRight) => new DataSourcePermission { Right = roleRight, Override = SecurityRoleOverride.Allow }).ToArray();
            return root;
        }
    }
}
