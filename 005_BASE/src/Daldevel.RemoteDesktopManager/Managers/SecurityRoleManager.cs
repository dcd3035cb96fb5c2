/*
 * Answers permission questions about connections, groups and data-source-wide rights for the
 * signed-in user. Checks typically return early on null input, administrators or a data source
 * without role support. Otherwise they read the connection's override through the private
 * GetPermissions helpers. When that override is Inherit or Default, they walk the groups returned
 * by GroupConnectionTypeManager.GetInheritedGroups until one decides, and if none does,
 * GetDefaultValue supplies the per-right fallback. Role lists are matched against the current user
 * by UserHasRole, FilterSecurity applies the view check to a whole list, and the two
 * Get...AccessInfo methods report where a permission comes from instead of a yes/no answer.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Daldevel.RemoteDesktopManager.Business;
    using Daldevel.RemoteDesktopManager.Kernel;
    using Daldevel.RemoteDesktopManager.Properties;
    using Daldevel.Utils;

    /// <summary>
    /// Provides convenient methods to handle permissions.
    /// </summary>
    public static class SecurityRoleManager
    {
        /// <summary>
        /// Marker that may follow a name in a role list; UserHasRole and FormatRoles keep only the
        /// text before its first occurrence, so "user1|u" is compared and shown as "user1".
        /// </summary>
        public const string UserSuffix = "|u";

        /// <summary>
        /// Gets a value indicating whether the current user can view the root connection.
        /// </summary>
        public static bool CanViewRootDefault
        {
            // False without a root connection. Otherwise the root goes through CanView with the
            // root fallback set to true, so an Inherit or Default view setting on the root yields
            // true on every path.
            get { return RootConnectionManager.HasRootConnection && CanView(RootConnectionManager.RootConnection, true); }
        }

        /// <summary>
        /// Gets a value indicating whether role are supported by the active data source.
        /// </summary>
        public static bool IsSupported
        {
            get
            {
                // With no active data source roles count as unsupported, which sends the callers
                // below into their unsupported branches.
                if (DataSourceService.DataSource == null)
                {
                    return false;
                }

                // && binds tighter than ||, so this reads: role support, or a DaldevelServer data
                // source that supports users.
                return DataSourceService.DataSource.Security.IsRoleSupported ||
                       DataSourceService.DataSource.DataSourceType == DataSourceType.DaldevelServer && DataSourceService.DataSource.Security.IsUserSupported;
            }
        }

        /// <summary>
        /// Indicates whether a new connection can be inserted in an existing connection.
        /// </summary>
        /// <param name="connection">The connection in which we try to insert.</param>
        /// <returns>True if the connection allow adding child connection</returns>
        public static bool CanAdd(Connection connection)
        {
            // A missing connection denies adding, while unsupported roles always allow it,
            // whatever the RequiredToAdd default is.
            if (connection == null)
            {
                return false;
            }

            if (!IsSupported)
            {
                return true;
            }

            return HasAccess(connection, SecurityRoleRight.RequiredToAdd);
        }

        /// <summary>
        /// Indicates whether a new connection can be inserted in a given group.
        /// </summary>
        /// <param name="group">The group in which we try to insert.</param>
        /// <returns>True if we have the access.</returns>
        public static bool CanAddInGroup(string group)
        {
            // The group lookup result goes straight to CanAdd, so a name for which
            // FindConnectionGroup returns null is reported as not allowed.
            return CanAdd(ConnectionService.FindConnectionGroup(group));
        }

        /// <summary>
        /// Indicates whether a connection or connection group can be deleted.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the connection can be deleted.</returns>
        public static bool CanDelete(Connection connection)
        {
            // Same order as CanAdd: null denies, unsupported roles allow, otherwise
            // RequiredToDelete is resolved through HasAccess.
            if (connection == null)
            {
                return false;
            }

            if (!IsSupported)
            {
                return true;
            }

            return HasAccess(connection, SecurityRoleRight.RequiredToDelete);
        }

        /// <summary>
        /// Indicates whether a connection group can be deleted.
        /// </summary>
        /// <param name="group">The group from which the permissions are evaluated.</param>
        /// <returns>True if the connection can be deleted.</returns>
        public static bool CanDeleteInGroup(string group)
        {
            return CanDelete(ConnectionService.FindConnectionGroup(group));
        }

        /// <summary>
        /// Indicates whether a connection can be edited.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the connection can be edited.</returns>
        public static bool CanEdit(Connection connection)
        {
            // Same order as CanAdd: null denies, unsupported roles allow, otherwise RequiredToEdit
            // is resolved through HasAccess.
            if (connection == null)
            {
                return false;
            }

            if (!IsSupported)
            {
                return true;
            }

            return HasAccess(connection, SecurityRoleRight.RequiredToEdit);
        }

        /// <summary>
        /// Indicates whether a connection can be executed.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <param name="askForTemporaryAccess">if true, lets use temporary access.</param>
        /// <returns>True if the connection can be executed.</returns>
        public static CanExecuteResult CanExecute(Connection connection, bool askForTemporaryAccess = false)
        {
            if (connection == null)
            {
                return CanExecuteResult.AccessDenied;
            }

            if (!IsSupported)
            {
                return CanExecuteResult.Granted;
            }

            // Granted when RequiredToExecute resolves to true, or when temporary access is allowed
            // for the connection and CheckForAccessApproved reports approval for its ID and the
            // Open action. Because of ||, the temporary-access service is only queried when the
            // role check fails.
            if (HasAccess(connection, SecurityRoleRight.RequiredToExecute) || (Kernel.TemporaryAccessService.IsTemporaryAccessAllowed(connection) && Kernel.TemporaryAccessService.CheckForAccessApproved(connection.ID, AccessRequestAction.Open)))
            {
                return CanExecuteResult.Granted;
            }
            else if (askForTemporaryAccess)
            {
                // Reached only after both checks failed; the service's own result is returned
                // unchanged.
                return Kernel.TemporaryAccessService.ValidateTemporaryAccess(connection, AccessRequestAction.Open);
            }
            else
            {
                return CanExecuteResult.AccessDenied;
            }
        }

        /// <summary>
        /// Indicates whether connections can be executed.
        /// </summary>
        /// <param name="connections">The connections from which the permissions are evaluated.</param>
        /// <param name="askForTemporaryAccess">if true, lets use temporary access.</param>
        /// <returns>True if the connection can be executed.</returns>
        public static CanExecuteResult CanExecute(Connection[] connections, bool askForTemporaryAccess = false)
        {
            if (connections == null)
            {
                return CanExecuteResult.AccessDenied;
            }

            if (!IsSupported)
            {
                return CanExecuteResult.Granted;
            }

            // A single connection is delegated to the scalar overload, so temporary access can
            // still apply to it.
            if (connections.Length == 1)
            {
                return CanExecute(connections[0], askForTemporaryAccess);
            }
            else
            {
                // With several connections every one must pass RequiredToExecute. Temporary access
                // and askForTemporaryAccess are not consulted, and an empty array falls through to
                // Granted.
                foreach (Connection c in connections)
                {
                    if (!HasAccess(c, SecurityRoleRight.RequiredToExecute))
                    {
                        return CanExecuteResult.AccessDenied;
                    }
                }

                return CanExecuteResult.Granted;
            }
        }

        /// <summary>
        /// No null or support check here: HasAccess grants administrators and otherwise returns the
        /// right's default for a null connection or unsupported roles.
        /// </summary>
        public static bool CanEditInformation(Connection connection)
        {
            return HasAccess(connection, SecurityRoleRight.RequiredToEditInformation);
        }

        /// <summary>
        /// Indicates whether a connection group can be edited.
        /// </summary>
        /// <param name="group">The group from which the permissions are evaluated.</param>
        /// <returns>True if the connection can be edited.</returns>
        public static bool CanEditInGroup(string group)
        {
            return CanEdit(ConnectionService.FindConnectionGroup(group));
        }

        /// <summary>
        /// Indicates whether the permissions can be edited.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the permissions can be edited.</returns>
        public static bool CanEditSecurity(Connection connection)
        {
            // Like CanEditInformation, relies on HasAccess for null and unsupported cases;
            // RequiredToEditSecurity defaults to denied.
            return HasAccess(connection, SecurityRoleRight.RequiredToEditSecurity);
        }

        /// <summary>
        /// Indicates whether the inventory report can be executed.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the inventory report can be executed.</returns>
        public static bool CanExecuteInventoryReport(Connection connection)
        {
            return HasAccess(connection, SecurityRoleRight.RequiredToExecuteInventoryReport);
        }

        /// <summary>
        /// Indicates whether the remote tools can be executed.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the remote tools can be executed.</returns>
        public static bool CanExecuteRemoteTools(Connection connection)
        {
            return HasAccess(connection, SecurityRoleRight.RequiredToExecuteTools);
        }

        /// <summary>
        /// Decides visibility from RoleOverride and ViewOverride on the connection itself, without
        /// walking parent groups. defaultRootCanView is returned for top-level items with an
        /// inherited or default view setting.
        /// </summary>
        public static bool CanView(Connection connection, bool defaultRootCanView = true)
        {
            // Administrators see everything, and this is checked before the null check.
            if (SecurityManager.IsAdministrator)
            {
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            if (!IsSupported)
            {
                return true;
            }

            // The connection-wide RoleOverride wins when it is AllowAll or DenyAll; any other
            // value falls through to the view-specific setting.
            switch (connection.Security.RoleOverride)
            {
                case SecurityRoleOverride.AllowAll: return true;
                case SecurityRoleOverride.DenyAll: return false;
            }

            switch (connection.Security.ViewOverride)
            {
                case SecurityRoleOverride.Inherit:
                case SecurityRoleOverride.Default:
                    // Top-level items take the caller's fallback: a group whose GroupMain gives an
                    // empty result from FileService.GetDirectoryName, or a non-group with an empty
                    // GroupMain. Nested items are visible here; hiding them through a parent group
                    // happens in FilterSecurity's first pass.
                    if (connection.ConnectionType == ConnectionType.Group)
                    {
                        if (FileService.GetDirectoryName(connection.GroupMain).IsNullOrEmpty())
                        {
                            return defaultRootCanView;
                        }
                    }
                    else if (connection.GroupMain.IsNullOrEmpty())
                    {
                        return defaultRootCanView;
                    }

                    return true;
                // Visible when UserHasRole matches ViewRoles against the current user name, user
                // info ID or current roles.
                case SecurityRoleOverride.Role: return UserHasRole(connection.Security.ViewRoles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);
                case SecurityRoleOverride.DenyAll: return false;
                case SecurityRoleOverride.AllowAll: return true;
                default: return true;
            }
        }

        /// <summary>
        /// Indicates whether the connection history can be viewed.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the connection history can be viewed.</returns>
        public static bool CanViewConnectionHistory(Connection connection)
        {
            return HasAccess(connection, SecurityRoleRight.RequiredToViewConnectionHistory);
        }

        /// <summary>
        /// Indicates whether the password can be displayed.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the password can be viewed.</returns>
        public static bool CanViewPassword(Connection connection)
        {
            return HasAccess(connection, SecurityRoleRight.RequiredToViewPassword);
        }

        /// <summary>
        /// Indicates whether the password history can be viewed.
        /// </summary>
        /// <param name="connection">The connection from which the permissions are evaluated.</param>
        /// <returns>True if the password history can be viewed.</returns>
        public static bool CanViewPasswordHistory(Connection connection)
        {
            // Private connections allow viewing password history without any role lookup.
            if (connection != null && connection.IsPrivate)
            {
                return true;
            }

            return HasAccess(connection, SecurityRoleRight.RequiredToViewPasswordHistory);
        }

        /// <summary>
        /// Returns the subset of connectionList the current user may see, minus entries flagged for
        /// cache removal.
        /// </summary>
        public static Connection[] FilterSecurity(Connection[] connectionList)
        {
            // Null or empty input yields a new empty array, not null.
            if (connectionList.IsNullOrEmpty())
            {
                return new Connection[] { };
            }

            // Uses SecurityManager.IsRoleSupported rather than IsSupported. When roles don't apply
            // or the user is an administrator, only IntelligentCacheAction.Remove entries are
            // dropped, and the same array instance comes back if none are flagged.
            if (!SecurityManager.IsRoleSupported || SecurityManager.IsAdministrator)
            {
                if (connectionList.Any(c => c.IntelligentCacheAction == IntelligentCacheAction.Remove))
                {
                    return connectionList.Where(c => c.IntelligentCacheAction != IntelligentCacheAction.Remove).ToArray();
                }

                return connectionList;
            }

            // Works on a copy, so connectionList can still be enumerated in the first pass while
            // toReturn shrinks.
            var toReturn = connectionList.ToList();
            // Computed once and passed to every CanView call, so top-level items follow the root's
            // visibility.
            var rootCanview = RootConnectionManager.HasRootConnection && CanView(RootConnectionManager.RootConnection);

            //First we remove connections that are hidden because of the parent group
            foreach (var c in connectionList)
            {
                // Only non-template groups with a non-Default view setting can hide their
                // contents. Groups are taken from the full input, so a group already removed as a
                // descendant is still evaluated.
                if (c.ConnectionType == ConnectionType.Group && !c.IsTemplate)
                {
                    if (c.Security.ViewOverride != SecurityRoleOverride.Default)
                    {
                        if (!CanView(c, rootCanview))
                        {
                            // We remove any connection hidden by a parent group
                            ConnectionService.RemoveConnectionsInGroup(c, toReturn);
                        }
                    }
                }
            }

            // Now we remove connections that the user cannot view
            for (int i = toReturn.Count - 1; i > -1; i--)
            {
                // Walking backwards keeps RemoveAt from shifting indices not yet visited.
                var c = toReturn[i];
                // Groups and links are kept in this pass; they leave the list only through the
                // first pass.
                if (c.ConnectionType != ConnectionType.Group && c.ConnectionType != ConnectionType.Link)
                {
                    if (!CanView(c, rootCanview))
                    {
                        toReturn.RemoveAt(i);
                    }
                }
            }

            // Cache-removal entries are stripped last, after security filtering, and a fresh array
            // is returned either way.
            if (toReturn.Any(c => c.IntelligentCacheAction == IntelligentCacheAction.Remove))
            {
                return toReturn.Where(c => c.IntelligentCacheAction != IntelligentCacheAction.Remove).ToArray();
            }

            return toReturn.ToArray();
        }

        /// <summary>
        /// Builds display text for a role list.
        /// </summary>
        public static string FormatRoles(string[] roles)
        {
            if (roles.IsNullOrEmpty())
            {
                // Null or empty input returns the SelectRolesOrUsers resource text instead of a
                // list.
                return MsgResources.SelectRolesOrUsers;
            }

            // Copied so the suffix stripping doesn't modify the caller's array.
            var toReturn = roles.ToArray();
            for (int i = 0; i < roles.Count(); i++)
            {
                // Keeps the part before the first UserSuffix, e.g. "user1|u" becomes "user1";
                // entries without the suffix are unchanged.
                toReturn[i] = toReturn[i].Split(new[] { UserSuffix }, StringSplitOptions.None)[0];
            }

            return toReturn.Concat(", ");
        }

        /// <summary>
        /// Explains instead of deciding: returns the override or formatted roles that govern right
        /// on connection, together with the name of the place the setting comes from.
        /// </summary>
        public static InheritedRoleInfo GetInheritedAccessInfo(Connection connection, SecurityRoleRight right)
        {
            if (!IsSupported)
            {
                return InheritedRoleInfo.Empty;
            }

            if (connection == null)
            {
                return InheritedRoleInfo.Empty;
            }

            // Reads the connection's own setting first; when RoleOverride isn't Role this is the
            // connection-wide override.
            PermissionSecurityRoleInfo info = GetPermissions(connection, right);

            switch (info.Override)
            {
                case SecurityRoleOverride.Inherit:
                case SecurityRoleOverride.Default:
                    // Same ancestor walk as HasAccess, except that for a group the last element of
                    // GetInheritedGroups is left out. E.g. with three entries for a group, only
                    // indices 1 and 0 are checked.
                    Connection[] connections = GroupConnectionTypeManager.GetInheritedGroups(connection);
                    int count = connections.Length;

                    if (connection.ConnectionType == ConnectionType.Group)
                    {
                        count--;
                    }

                    for (int i = count - 1; i > -1; i--)
                    {
                        Connection c = connections[i];

                        if (c != null)
                        {
                            PermissionSecurityRoleInfo localInfo = GetPermissions(c, right);
                            // The first ancestor with AllowAll, Role or DenyAll is reported with
                            // its Name. Inherit, or any value not listed such as Default,
                            // continues the walk.
                            switch (localInfo.Override)
                            {
                                case SecurityRoleOverride.Inherit: break;
                                case SecurityRoleOverride.AllowAll: return new InheritedRoleInfo(SecurityRoleOverride.AllowAll, c.Name);
                                case SecurityRoleOverride.Role: return new InheritedRoleInfo(FormatRoles(localInfo.Roles), c.Name);
                                case SecurityRoleOverride.DenyAll: return new InheritedRoleInfo(SecurityRoleOverride.DenyAll, c.Name);
                            }
                        }
                    }

                    // No ancestor decided, so the right's default is reported as Allowed or
                    // Disallowed text with the Root label as source.
                    if (GetDefaultValue(right))
                    {
                        return new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Allowed, BusinessResources.ConnectionType_Root);
                    }
                    else
                    {
                        return new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Disallowed, BusinessResources.ConnectionType_Root);
                    }

                // An explicit setting on the connection itself is reported with an empty source
                // name.
                case SecurityRoleOverride.Role: return new InheritedRoleInfo(FormatRoles(info.Roles), string.Empty);
                case SecurityRoleOverride.AllowAll: return new InheritedRoleInfo(SecurityRoleOverride.AllowAll, string.Empty);
                case SecurityRoleOverride.DenyAll: return new InheritedRoleInfo(SecurityRoleOverride.DenyAll, string.Empty);
                default: return InheritedRoleInfo.Empty;
            }
        }

        /// <summary>
        /// Describes the data-source-level setting for right, always labelled with the DataSource
        /// source text.
        /// </summary>
        public static InheritedRoleInfo GetDataSourcePermissionAccessInfo(SecurityRoleDataSourceRight right)
        {
            if (!IsSupported)
            {
                return InheritedRoleInfo.Empty;
            }

            PermissionDataSourceSecurityRoleInfo info = GetPermissions(DataSourceService.DataSourceSettings, right);

            switch (info.Override)
            {
                case SecurityRoleOverride.Role: return new InheritedRoleInfo(FormatRoles(info.Roles), BusinessResources.SecurityRoleOverride_DataSource);
                case SecurityRoleOverride.AllowAll: return new InheritedRoleInfo(SecurityRoleOverride.AllowAll, BusinessResources.SecurityRoleOverride_DataSource);
                case SecurityRoleOverride.DenyAll: return new InheritedRoleInfo(SecurityRoleOverride.DenyAll, BusinessResources.SecurityRoleOverride_DataSource);
                // Anything other than Role, AllowAll or DenyAll, including Inherit, is shown as
                // the right's default. Unlike HasAccess for data-source rights, the root
                // connection is not consulted here.
                default:
                {
                    if (GetDefaultValue(right))
                    {
                        return new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Allowed, BusinessResources.SecurityRoleOverride_DataSource);
                    }
                    else
                    {
                        return new InheritedRoleInfo(BusinessResources.SecurityRoleOverride_Disallowed, BusinessResources.SecurityRoleOverride_DataSource);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a data-source-wide right for the current user.
        /// </summary>
        public static bool HasAccess(SecurityRoleDataSourceRight right)
        {
            if (SecurityManager.IsAdministrator)
            {
                return true;
            }

            // Computed before the support check because it is also the answer when roles are
            // unsupported.
            bool defaultBoolValue = GetDefaultValue(right);

            // Without role support or without a root connection, the default decides.
            if (!IsSupported || !RootConnectionManager.HasRootConnection)
            {
                return defaultBoolValue;
            }

            PermissionDataSourceSecurityRoleInfo info = GetPermissions(DataSourceService.DataSourceSettings, right);
            // Inherit at the data-source level defers to the root connection's Root permissions
            // for the same right.
            if (info.Override == SecurityRoleOverride.Inherit)
            {
                info = GetPermissions(RootConnectionManager.RootConnection.Root, right);
            }

            switch (info.Override)
            {
                case SecurityRoleOverride.Role: return UserHasRole(info.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);
                case SecurityRoleOverride.AllowAll: return true;
                case SecurityRoleOverride.DenyAll: return false;
                // Still Inherit after the root lookup, or any unlisted value, falls back to the
                // default.
                case SecurityRoleOverride.Inherit: return defaultBoolValue;
                default: return defaultBoolValue;
            }
        }

        /// <summary>
        /// The fallback for data-source rights when no explicit setting decides.
        /// </summary>
        public static bool GetDefaultValue(SecurityRoleDataSourceRight right)
                    {
                        switch (right)
            {
                case SecurityRoleDataSourceRight.CanAddInToDataSourceTree:
                case SecurityRoleDataSourceRight.CanViewServerCredentialEntries:
                case SecurityRoleDataSourceRight.CanManageServerCredentialEntries:
                case SecurityRoleDataSourceRight.CanViewCredentialRepositories:
                case SecurityRoleDataSourceRight.CanManageCredentialRepositories:
                case SecurityRoleDataSourceRight.CanHaveCredentialRepositoryReference:
                    return true;

                case SecurityRoleDataSourceRight.CanViewGlobalLog:
                    // Global log, export and import default to true only when the custom-security
                    // flag allows it and the data source uses legacy security, e.g. CanExport
                    // needs both CustomSecurity.CanExport and UseLegacySecurity true.
                    return SecurityManager.CustomSecurity.CanViewGlobalLogs && DataSourceService.DataSourceSettings.UseLegacySecurity;

                case SecurityRoleDataSourceRight.CanExport:
                    return SecurityManager.CustomSecurity.CanExport && DataSourceService.DataSourceSettings.UseLegacySecurity;

                case SecurityRoleDataSourceRight.CanImport:
                    return SecurityManager.CustomSecurity.CanImport && DataSourceService.DataSourceSettings.UseLegacySecurity;

                default:
                    // Any other data-source right defaults to denied.
                    return false;
            }
        }

        /// <summary>
        /// The fallback for connection rights when neither the connection nor any ancestor decides.
        /// </summary>
        public static bool GetDefaultValue(SecurityRoleRight right)
        {
            switch (right)
            {
                default:
                    // Every right not listed below is allowed by default; placing the default
                    // label first doesn't change matching.
                    return true;

                case SecurityRoleRight.RequiredToViewPassword:
                case SecurityRoleRight.RequiredToViewPasswordHistory:
                case SecurityRoleRight.RequiredToEditSecurity:
                case SecurityRoleRight.RequiredToViewConnectionHistory:
                    // Password, password history, security editing and connection history default
                    // to denied, so they need an explicit grant.
                    return false;
            }
        }

        /// <summary>
        /// Resolves a connection right for the current user: administrators first, then the
        /// connection's own setting, then inherited groups, then the right's default.
        /// </summary>
        public static bool HasAccess(Connection connection, SecurityRoleRight right)
        {
            if (SecurityManager.IsAdministrator)
            {
                return true;
            }

            // Computed up front because unsupported roles, a null connection and an undecided walk
            // all return it.
            bool defaultBoolValue = GetDefaultValue(right);

            if (!IsSupported)
            {
                return defaultBoolValue;
            }

            if (connection == null)
            {
                return defaultBoolValue;
            }

            // With RoleOverride AllowAll, DenyAll or Inherit, this info carries that override for
            // every right, so the per-right table is read only under Role.
            PermissionSecurityRoleInfo info = GetPermissions(connection, right);

            switch (info.Override)
            {
                case SecurityRoleOverride.Inherit:
                case SecurityRoleOverride.Default:
                                // Walks GetInheritedGroups from the last element to the first,
                                // skipping nulls. E.g. RequiredToViewPassword with every entry
                                // Inherit returns false (its default), while one AllowAll entry
                                // returns true.
                                Connection[] connections = GroupConnectionTypeManager.GetInheritedGroups(connection);

                                for (int i = connections.Length - 1; i > -1; i--)
                                {
                                    Connection c = connections[i];

                                    if (c != null)
                                    {
                            PermissionSecurityRoleInfo localInfo = GetPermissions(c, right);
                                        switch (localInfo.Override)
                                        {
                                            // Inherit continues the walk; Default and any other
                                            // unlisted value fall out of the inner switch and also
                                            // continue.
                                            case SecurityRoleOverride.Inherit: break;
                                case SecurityRoleOverride.AllowAll: return true;
                                case SecurityRoleOverride.Role: return UserHasRole(localInfo.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);
                                case SecurityRoleOverride.DenyAll: return false;
                                        }
                                    }
                                }

                                return defaultBoolValue;
                // An explicit Role setting on the connection decides without looking at ancestors.
                case SecurityRoleOverride.Role: return UserHasRole(info.Roles, SecurityManager.UserInfoIDValue, SecurityManager.CurrentLoggedUserName);
                case SecurityRoleOverride.AllowAll: return true;
                case SecurityRoleOverride.DenyAll: return false;
                default: return defaultBoolValue;
            }
        }

        /// <summary>
        /// True when any entry names the user or one of the user's roles.
        /// </summary>
        public static bool UserHasRole(string[] roles, string userInfoID, string userName)
        {
            foreach (string role in roles)
            {
                // Compares the name part before UserSuffix with userName ignoring case, so
                // "USER1|u" matches user "user1".
                if (string.Compare(role.Split(new[] { UserSuffix }, StringSplitOptions.None)[0], userName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }

                // Otherwise the raw entry must equal the user info ID exactly or appear in
                // SecurityManager.CurrentRoles.
                if (role == userInfoID || SecurityManager.CurrentRoles.Contains(role))
                {
                    return true;
                }
            }

            return false;
        }

        private static PermissionDataSourceSecurityRoleInfo GetPermissions(DataSourceSettings dataSourceSettings, SecurityRoleDataSourceRight right)
        {
            // Data-source-level lookup; HasAccess and GetDataSourcePermissionAccessInfo read
            // DataSourceService.DataSourceSettings through it.
            return dataSourceSettings.GetPermissions(right);
        }

        private static PermissionDataSourceSecurityRoleInfo GetPermissions(RootConnection connection, SecurityRoleDataSourceRight right)
        {
            // Root-level lookup that HasAccess uses when the data-source setting is Inherit.
            return connection.GetPermissions(right);
        }

        private static PermissionSecurityRoleInfo GetPermissions(Connection connection, SecurityRoleRight right)
        {
            // Only under Role are per-right settings read. Otherwise a fresh info for right
            // carries the connection-wide RoleOverride, so AllowAll, DenyAll or Inherit apply to
            // every right alike.
            if (connection.Security.RoleOverride == SecurityRoleOverride.Role)
            {
                return connection.Security.GetPermissions(right);
            }
            else
            {
                return new Business.PermissionSecurityRoleInfo(right)
                {
                    Override = connection.Security.RoleOverride,
                };
            }
        }
    }
}
