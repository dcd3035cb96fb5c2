/*
 * Keeps a registry of group type descriptors and provides helpers that read and rewrite the group
 * path strings stored on connections. A group path separates levels with a backslash, and one
 * Group value can list several paths separated by semicolons; the helpers split, merge, sanitize,
 * trim and normalize these strings. The static constructor fills the descriptor list once. Find
 * searches that list, and IsSupported passes what Find returns to SupportService. Lookups over
 * connection lists go through ConnectionService or PrivateConnectionService, chosen by a
 * private-vault flag or by the connection's IsPrivate value.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class GroupConnectionTypeManager
    {
        /// <summary>
        /// Filled only by Load, which the static constructor calls, with the folder descriptor
        /// first. Find returns the first match in this order, so the order decides which descriptor
        /// wins when two share a type and subtype.
        /// </summary>
        private static readonly List<GroupConnectionTypeDescriptor> descriptors = new List<GroupConnectionTypeDescriptor>();

        /// <summary>
        /// When no descriptor matches the connection's group type and subtype, this returns false
        /// without calling SupportService.
        /// </summary>
        public static bool IsSupported(GroupConnection connection)
        {
            GroupConnectionTypeDescriptor descriptor = Find(connection.GroupType, connection.ConnectionSubType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        public static bool IsSupported(GroupConnectionType type, string subType)
        {
            GroupConnectionTypeDescriptor descriptor = Find(type, subType);
            return descriptor != null && SupportService.IsSupported(descriptor);
        }

        /// <summary>
        /// The runtime runs this once before the first use of any static member, so Default and the
        /// descriptor list are filled before Find, Descriptors or IsSupported read them.
        /// </summary>
        static GroupConnectionTypeManager()
        {
            Load();
        }

        /// <summary>
        /// Set by Load to the folder descriptor, which is also the first entry in the registry.
        /// </summary>
        public static GroupFolderConnectionTypeDescriptor Default { get; private set; }

        /// <summary>
        /// Returns a new array on each call, so changes to the returned array do not reach the
        /// registry.
        /// </summary>
        public static GroupConnectionTypeDescriptor[] Descriptors { get { return descriptors.ToArray(); } }

        /// <summary>
        /// Counts distinct group names that are used by non-group entries in the cache but are not
        /// the Group value of any group entry. For example, if a cached entry has Group "A;B\\C",
        /// it is split into "A" and "B\\C". Each part goes through Connection.SplitGroup, the
        /// results are flattened and deduplicated, names equal to a group entry's Group are
        /// removed, and what remains is counted.
        /// </summary>
        public static int VirtualGroupCount
        {
            get
            {
                Connection[] groups = ConnectionService.Groups;
                // Entries in the cache that are not group entries; their Group strings supply the
                // names that are counted.
                Connection[] virtualGroups = (ConnectionService.ConnectionsCache.Except(groups)).ToArray();

                var r = groups.Select(c => c.Group);

                // Puts the group names into an array once, so Except reads a fixed set instead of
                // running the projection again.
                var projectBy = r as string[] ?? r.ToArray();
                return (((virtualGroups.Select(c => c.Group.Split(';')).SelectMany(g => g).Select(Connection.SplitGroup).SelectMany(g => g).Distinct().ToList())).Except(projectBy)).Count();
            }
        }

        /// <summary>
        /// Removes currentGroup from the connection's semicolon list and writes the remaining paths
        /// back, joined by ';'. For example, Group "A;B\\C;D" with currentGroup "B\\C" becomes
        /// "A;D". When the list contains ';', GetMultiGroups sanitizes it first, so trailing spaces
        /// and backslashes on each part are trimmed before the comparison.
        /// </summary>
        public static void DeleteMultiGroups(Connection connection, string currentGroup)
        {
            var multigroup = GetMultiGroups(connection.Group);

            List<string> groups = new List<string>();

            if (!ArrayUtils.IsNullOrEmpty(multigroup))
            {
                groups.AddRange(multigroup);
            }

            // List.Remove takes out only the first equal entry. Duplicates were already dropped by
            // SanitizeGroup when the list had several parts.
            if (groups.IndexOf(currentGroup) > -1)
            {
                groups.Remove(currentGroup);
            }

            connection.Group = StringUtils.Concat(groups.ToArray(), ";");
        }

        /// <summary>
        /// Acts only on group entries marked virtual: it saves the entry to the current data source
        /// and then refreshes the connection lists. Null input, non-group entries and non-virtual
        /// groups return with no change.
        /// </summary>
        public static void EnsureNonVirtualGroup(Connection connection)
        {
            if (connection is null || connection.ConnectionType != ConnectionType.Group || !connection.GroupDetails.IsVirtual)
            {
                return;
            }

            ConnectionService.SaveConnection(ConnectionService.DataSource, connection);
            ConnectionService.RefreshConnections();
        }

        public static GroupConnectionTypeDescriptor Find(GroupConnectionType connectionType, string connectionSubType)
        {
            // The subtype is upper-cased and null is treated as empty. So (type, null) matches a
            // descriptor whose SubType is null or "", and "abc" matches "ABC".
            string csType = StringUtils.NullToEmpty(connectionSubType).ToUpper();
            foreach (GroupConnectionTypeDescriptor descriptor in descriptors)
            {
                if (descriptor != null && descriptor.ConnectionType == connectionType &&
                    (StringUtils.NullToEmpty(descriptor.SubType).ToUpper() == csType))
                {
                    return descriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// A non-group entry comes back alone in a one-element array. For a group, every connection
        /// in the private or shared list whose GroupMain equals the group's path or lies below it
        /// is returned, including the group entry itself.
        /// </summary>
        public static Connection[] GetConnectionContent(Connection connection)
        {
            if (connection.ConnectionType != ConnectionType.Group)
            {
                return new[] { connection };
            }

            string groupMain = connection.GroupMain;
            List<Connection> match = new List<Connection>();
            foreach (var currentConnection in connection.IsPrivate ? PrivateConnectionService.Connections : ConnectionService.Connections)
            {
                if (!string.IsNullOrEmpty(currentConnection.GroupMain))
                {
                    // The backslash added before StartsWith keeps sibling names apart: for
                    // groupMain "A\\B", "A\\B\\C" matches but "A\\BC" does not.
                    if (currentConnection.GroupMain == groupMain || currentConnection.GroupMain.StartsWith(groupMain + "\\", StringComparison.InvariantCulture))
                    {
                        match.Add(currentConnection);
                    }
                }
            }

            return match.ToArray();
        }

        /// <summary>
        /// Returns null for null input and for non-group entries; otherwise GroupDetails builds the
        /// result.
        /// </summary>
        public static DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection is null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.Group)
            {
                return null;
            }

            return connection.GroupDetails.ToDataConnectionString();
        }

        /// <summary>
        /// Returns the input connections plus the group entries for every group path they use,
        /// sorted by ToString. The first pass records the paths of group entries already in the
        /// input. The second pass expands each distinct GroupMain through SplitGroup, which adds
        /// only the groups not yet recorded. Whatever FindConnectionGroup returns is added as it
        /// is.
        /// </summary>
        public static Connection[] GetConnectionsWithGroups(Connection[] connections)
        {
            List<Connection> result = new List<Connection>();
            result.AddRange(connections);

            // Keys are paths with one trailing backslash removed, so "A\\" and "A" count as the
            // same group; values keep the original path.
            Hashtable currentGroupMains = new Hashtable();
            foreach (Connection connection in connections)
            {
                if (!string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType == ConnectionType.Group)
                {
                    if (!currentGroupMains.ContainsKey(TrimSlash(connection.GroupMain)))
                    {
                        currentGroupMains.Add(TrimSlash(connection.GroupMain), connection.GroupMain);
                    }
                }
            }

            // Records each GroupMain already expanded, so a path shared by many entries is split
            // only once.
            Hashtable splittedGroups = new Hashtable();

            foreach (Connection connection in connections)
            {

                if (!string.IsNullOrEmpty(connection.GroupMain) && !splittedGroups.ContainsKey(connection.GroupMain))
                {
                    if (ConnectionDefinitionManager.IsSessionType(connection, true) ||
                        ConnectionDefinitionManager.IsGroupType(connection, true) ||
                        ConnectionDefinitionManager.IsDataEntryType(connection, true) ||
                        ConnectionDefinitionManager.IsCredentialType(connection, true) ||
                        ConnectionDefinitionManager.IsCredentialType(connection, true))
                    {
                        // SplitGroup adds to both tables, so later entries with the same path or
                        // with known segments add nothing more.
                        SplitGroup(connection.GroupMain, splittedGroups, currentGroupMains, result);
                    }
                }
            }

            // Sorting by ToString mixes the added group entries in with the input entries instead
            // of leaving them at the end.
            var o = result.OrderBy(c => c.ToString()).ToArray();

            return o;
        }

        /// <summary>
        /// Returns the non-group entries from the chosen cache that sit in groupName or in any
        /// group below it. A null or empty groupName selects root-level entries, meaning those with
        /// no GroupMain. The separator appended to the name works as in GetConnectionContent: "A"
        /// matches "A\\x" but not "AB\\x".
        /// </summary>
        public static Connection[] GetCurrentConnections(string groupName, bool isPrivateVault)
        {
            Connection[] connections = GetConnectionsCache(isPrivateVault);
            List<Connection> match = new List<Connection>();
            string groupNameAndSep = groupName + "\\";

            foreach (Connection connection in connections)
            {
                if (connection.ConnectionType != ConnectionType.Group)
                {
                    if (string.IsNullOrEmpty(groupName))
                    {
                        if (string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType != ConnectionType.Group)
                        {
                            match.Add(connection);
                        }

                        // At root level, only entries without a GroupMain qualify, so the path
                        // test below is skipped.
                        continue;
                    }

                    if (connection.GroupMain == groupName ||
                        connection.GroupMain.StartsWith(groupNameAndSep))
                    {
                        match.Add(connection);
                    }
                }
            }

            return match.ToArray();
        }

        /// <summary>
        /// Same selection as GetCurrentConnections, except that group entries are kept when
        /// groupName is given; at root level group entries are still left out.
        /// </summary>
        public static Connection[] GetCurrentConnectionsWithGroups(string groupName, bool isPrivateVault)
        {
            Connection[] connections = GetConnectionsCache(isPrivateVault);
            List<Connection> match = new List<Connection>();
            string groupNameAndSep = groupName + "\\";

            foreach (Connection connection in connections)
            {
                if (string.IsNullOrEmpty(groupName))
                {
                    if (string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType != ConnectionType.Group)
                    {
                        match.Add(connection);
                    }

                    continue;
                }

                if (connection.GroupMain == groupName ||
                    connection.GroupMain.StartsWith(groupNameAndSep))
                {
                    match.Add(connection);
                }
            }

            return match.ToArray();
        }

        /// <summary>
        /// Maps the group's default action to an open mode. UseGlobal is first replaced by the
        /// global option. If the option is also UseGlobal, or the action is Nothing, the result is
        /// Auto. A null connection and any value not listed give Connect.
        /// </summary>
        public static OpenConnectionMode GetDefaultAction(Connection connection)
        {
            if (connection is null)
            {
                return OpenConnectionMode.Connect;
            }

            GroupEntryAction action = connection.GroupDetails.DefaultAction;
            if (action == GroupEntryAction.UseGlobal)
            {
                action = OptionService.Options.DefaultGroupEntryAction;
            }

            switch (action)
            {
                case GroupEntryAction.UseGlobal:
                    return OpenConnectionMode.Auto;
                case GroupEntryAction.Nothing:
                    return OpenConnectionMode.Auto;
                case GroupEntryAction.Edit:
                    return OpenConnectionMode.Edit;
                case GroupEntryAction.Connect:
                    return OpenConnectionMode.Connect;
                case GroupEntryAction.Download:
                    return OpenConnectionMode.Download;
                default:
                    return OpenConnectionMode.Connect;
            }
        }

        /// <summary>
        /// This getter and the ones below read GroupDetails fields and return null only when the
        /// connection itself is null.
        /// </summary>
        public static string GetHost(Connection connection)
        {
            return connection is null ? null : connection.GroupDetails.Host;
        }

        public static string GetHostDomain(Connection connection)
        {
            return connection is null ? null : connection.GroupDetails.Domain;
        }

        public static string GetHostPassword(Connection connection)
        {
            return connection is null ? null : connection.GroupDetails.Password;
        }

        public static string GetHostUserName(Connection connection)
        {
            return connection is null ? null : connection.GroupDetails.UserName;
        }

        /// <summary>
        /// Reads the same Host field as GetHost; nothing about a port is added here.
        /// </summary>
        public static string GetHostWithPort(Connection connection)
        {
            return connection is null ? null : connection.GroupDetails.Host;
        }

        /// <summary>
        /// Lists the groups a connection inherits from, in order. The root connection comes first,
        /// only for non-private entries and only when one exists. Next comes one group entry per
        /// segment of the path, from SplitInGroupConnections, which creates entries for segments
        /// that are not found. When includeParent is set and a parent is found, the parent comes
        /// last.
        /// </summary>
        public static Connection[] GetInheritedGroups(Connection connection, bool includeParent)
        {
            if (connection is null)
            {
                return new Connection[0];
            }

            List<Connection> match = new List<Connection>();

            if (!connection.IsPrivate && RootConnectionManager.HasRootConnection)
            {
                match.Add(RootConnectionManager.RootConnection);
            }

            Connection parent = null;
            string connectionGroup = string.Empty;
            if (includeParent)
            {
                parent = ConnectionService.FindConnectionParent(connection);
                if (parent != null)
                {
                    // From here on, the parent stands in for the connection, so both the path and
                    // the IsPrivate flag passed below come from the parent.
                    connection = parent;
                }
                connectionGroup = connection.GroupMain;
            }
            else if (connection.IsChild)
            {
                parent = ConnectionService.FindConnectionParent(connection);
                if (parent != null)
                {
                    connectionGroup = parent.GroupMain;
                }
            }
            else
            {
                connectionGroup = connection.GroupMain;
            }

            var connections = SplitInGroupConnections(connectionGroup, false, connection.IsPrivate);
            match.AddRange(connections);

            if (parent != null && includeParent)
            {
                match.Add(parent);
            }
            return match.ToArray();
        }

        /// <summary>
        /// A null or empty input returns a one-element array holding that same value. A value
        /// without ';' is returned unchanged, so "A\\" keeps its trailing backslash. A list is
        /// sanitized before splitting: "A\\ ;B;A" becomes "A;B" and then ["A", "B"].
        /// </summary>
        public static string[] GetMultiGroups(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return new[] {group};
            }

            if (@group.Contains(";"))
            {
                return SanitizeGroup(@group).Split(';');
            }
            else
            {
                return new[] {group};
            }
        }

        /// <summary>
        /// Removes a trailing backslash and then takes FileService's directory name for the path; a
        /// null result becomes an empty string.
        /// </summary>
        public static string GetParentGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return string.Empty;
            }

            group = StringUtils.RemoveTraillingSlash(group);
            return StringUtils.NullToEmpty(Kernel.FileService.GetDirectoryName(group));
        }

        /// <summary>
        /// Returns the root-level, non-group entries of the chosen cache. A NullReferenceException
        /// raised anywhere in the scan gives an empty array instead of an exception.
        /// </summary>
        public static Connection[] GetRootConnections(bool isPrivateVault)
        {
            try
            {
                Connection[] connections = GetConnectionsCache(isPrivateVault);
                var match = new List<Connection>();
                foreach (Connection connection in connections)
                {
                    if (connection != null && string.IsNullOrEmpty(connection.GroupMain) &&
                        connection.ConnectionType != ConnectionType.Group)
                    {
                        match.Add(connection);
                    }
                }

                return match.ToArray();
            }
            catch (NullReferenceException)
            {
                return new Connection[0];
            }
        }

        /// <summary>
        /// Builds an ID from the enum member name and the subtype. For example, (Server, null)
        /// gives "GroupServer" and (Server, "X") gives "GroupServerX".
        /// </summary>
        public static string GetTypeID(GroupConnectionType connectionType, string connectionSubType)
        {
            if (string.IsNullOrEmpty(connectionSubType))
            {
                return "Group" + connectionType.ToString();
            }

            return "Group" + connectionType + connectionSubType;
        }

        /// <summary>
        /// Returns true when the data source filters by department and at least one listed path is
        /// neither a department nor below one. With departments ["IT"], "IT\\Srv;HR" is true
        /// because "HR" fails, while "IT;IT\\Srv" is false.
        /// </summary>
        public static bool IsCrossDepartment(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                return false;
            }

            if (!ConnectionService.DataSource.Filters.HasDepartments)
            {
                return false;
            }

            var multiName = GetMultiGroups(groupName);

            string[] departments = ConnectionService.DataSource.Filters.Departments;
            // The backslash appended to each department stops "IT" from also covering "ITX".
            bool isCrossDepartment = multiName.Any(g => !departments.Any(f => g == f || g.StartsWith(f + "\\")));
            return isCrossDepartment;
        }

        /// <summary>
        /// Templates and non-group types never count as duplicates. Otherwise the groups with the
        /// same Group value are looked up in the private vault when it is current, or else in the
        /// shared one. Any match with a different ID counts as a duplicate; when silent is false, a
        /// warning is shown before returning true.
        /// </summary>
        public static bool IsDuplicate(Connection connection, bool isTemplate, bool silent = true)
        {
            if (isTemplate)
            {
                return false;
            }

            if (!ConnectionDefinitionManager.IsGroupType(connection, false))
            {
                return false;
            }

            Connection[] groups;
            if (PrivateConnectionService.IsCurrent)
            {
                groups = PrivateConnectionService.FindConnectionGroups(connection.Group);
            }
            else
            {
                groups = ConnectionService.FindConnectionGroups(connection.Group);
            }
            if (groups != null)
            {
                foreach (Connection existing in groups)
                {
                    if (existing.ID != connection.ID)
                    {
                        if (silent) {
                            return true;
                        }
                        UIService.ShowWarningMessage(Properties.MsgResources.CantDuplicateGroupWithTheSameName);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds currentGroup to the connection's semicolon list if it is not already there, and
        /// writes the list back. For example, "A;B" with "C" becomes "A;B;C", while "A;B" with "B"
        /// stays "A;B". A null currentGroup is treated as an empty string.
        /// </summary>
        public static void MergeMultiGroups(Connection currentConnection, string currentGroup)
        {
            if (currentConnection is null)
            {
                return;
            }

            currentGroup = StringUtils.NullToEmpty(currentGroup);
            var multigroup = GetMultiGroups(currentConnection.Group);

            var groups = new List<string>();

            if (!ArrayUtils.IsNullOrEmpty(multigroup))
            {
                groups.AddRange(multigroup);
            }
            if (groups.IndexOf(currentGroup) < 0)
            {
                groups.Add(currentGroup);
            }

            currentConnection.Group = StringUtils.Concat(groups.ToArray(), ";");
        }

        /// <summary>
        /// Collapses repeated backslashes and removes a leading or trailing backslash, so
        /// "\\A\\\\B\\" becomes "A\\B". The check before this step returns early when none of these
        /// cases occur, which leaves the string untouched.
        /// </summary>
        public static void NormalizeGroup(Connection connection)
        {
            if (connection is null)
            {
                return;
            }

            if (string.IsNullOrEmpty(connection.Group))
            {
                return;
            }

            // The verbatim literal here is two backslashes, so this test looks for an empty
            // segment inside the path.
            if (!connection.Group.Contains(@"\\") && connection.Group[0] != '\\' && connection.Group[connection.Group.Length-1] != '\\')
            {
                return;
            }

            connection.Group = string.Join(@"\", connection.Group.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }
        
        /// <summary>
        /// Trims trailing spaces and backslashes from each semicolon part, drops repeated parts
        /// while keeping the first one's position, and joins the result. Empty parts are kept. For
        /// example, "A\\;B ;A" becomes "A;B".
        /// </summary>
        public static string SanitizeGroup(string group)
        {
            if (string.IsNullOrEmpty(group))
            {
                return group;
            }
            
            return group.Split(';').Select(t => string.IsNullOrEmpty(t) ? t : t.TrimEnd(' ', '\\')).Distinct().Aggregate((p, n) => p + ";" + n);
        }

        /// <summary>
        /// Acts only on group entries; null and other types are ignored.
        /// </summary>
        public static void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection is null)
            {
                return;
            }

            if (connection.ConnectionType != ConnectionType.Group)
            {
                return;
            }

            connection.GroupDetails.SetConnectionString(connectionString);
        }

        public static void SetHost(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.GroupDetails.Host = host;
        }

        public static void SetHostDomain(Connection connection, string domain)
        {
            if (connection is null)
            {
                return;
            }

            connection.GroupDetails.Domain = domain;
        }

        /// <summary>
        /// Returns false only for a null connection, and true after the password is stored.
        /// </summary>
        public static bool SetHostPassword(Connection connection, string password)
        {
            if (connection is null)
            {
                return false;
            }

            connection.GroupDetails.Password = password;
            return true;
        }

        /// <summary>
        /// Same contract as SetHostPassword: false only for a null connection.
        /// </summary>
        public static bool SetHostUserName(Connection connection, string userName)
        {
            if (connection is null)
            {
                return false;
            }

            connection.GroupDetails.UserName = userName;
            return true;
        }

        public static void SetHostWithPort(Connection connection, string host)
        {
            if (connection is null)
            {
                return;
            }

            connection.GroupDetails.Host = host;
        }

        /// <summary>
        /// Writes the list joined by ';' as the connection's Group.
        /// </summary>
        public static void SetMultiGroups(Connection currentConnection, string[] groupList)
        {

            if (ArrayUtils.IsNullOrEmpty(groupList))
            {
                currentConnection.Group = string.Empty;
            }

            currentConnection.Group = StringUtils.Concat(groupList, ";");
        }

        /// <summary>
        /// Returns one entry per segment that Connection.SplitGroup produces from groupName, each
        /// looked up in the private or shared vault. A segment that is not found is created through
        /// ConnectionService when allowNull is false. When allowNull is true, the slot stays null,
        /// so the result keeps one slot per segment.
        /// </summary>
        public static Connection[] SplitInGroupConnections(string groupName, bool allowNull, bool isPrivateVaultConnection = false)
        {
            string[] splitedGroupName = Connection.SplitGroup(groupName);
            List<Connection> result = new List<Connection>();

            foreach (string group in splitedGroupName)
            {
                Connection connection;
                if (isPrivateVaultConnection)
                {
                    connection = PrivateConnectionService.FindConnectionGroup(group, true);
                }
                else
                {
                    connection = ConnectionService.FindConnectionGroup(group, true);
                }
                if (connection is null && !allowNull)
                {
                    connection = ConnectionService.CreateGroupConnection(group);
                }
                result.Add(connection);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Rewrites the Group of the given connections against the selected groups. First, each
        /// non-group entry keeps only the paths that lie within a selected group. Then DoTrimGroup
        /// rewrites the paths once per selected group. If any connection in the set is itself a
        /// group, the selection is first reduced to its outermost groups. For example, with
        /// selection "A\\B", a connection with Group "A\\B\\C;D" keeps only "A\\B\\C".
        /// </summary>
        public static void TrimGroupsFromSelection(Connection[] connections, Connection[] currentSelection)
        {
            if (ArrayUtils.IsNullOrEmpty(connections))
            {
                return;
            }

            bool selectedGroup = false;
            
            foreach (var connection in connections)
            {
                if (ConnectionDefinitionManager.IsGroupType(connection, false))
                {
                    selectedGroup = true;
                    break;
                }
            }

            var groups = currentSelection;
            if (selectedGroup)
            {
                groups = GetSelectedGroups(currentSelection);
            }

            foreach (Connection connection in connections)
            {
                if (!ConnectionDefinitionManager.IsGroupType(connection, false))
                {
                    var newGroup = new List<string>();
                    foreach (var groupListConnection in groups)
                    {
                        var groupToTrim = groupListConnection.GroupMain;

                        foreach (var existingGroup in connection.Groups)
                        {
                            // The separator check keeps "A\\B" from matching "A\\BC"; a group with
                            // no GroupMain selects nothing.
                            if (!string.IsNullOrEmpty(groupToTrim) && (existingGroup == groupToTrim || existingGroup.StartsWith(groupToTrim + "\\")))
                            {
                                newGroup.Add(existingGroup);
                            }
                        }
                        
                    }

                    // Joins the kept paths with ';' in the order they were found, which is
                    // selection order first and then the connection's own order.
                    if (newGroup.Count > 0)
                    {
                        string currentGroupList = string.Empty;
                        foreach (var groupName in newGroup)
                        {
                            if (string.IsNullOrEmpty(currentGroupList))
                            {
                                currentGroupList += groupName;
                            }
                            else
                            {
                                currentGroupList = currentGroupList + ";" + groupName;
                            }
                        }
                        connection.Group = currentGroupList;
                    }
                    else
                    {
                        // An entry with no path inside the selection ends up at root level.
                        connection.Group = string.Empty;
                    }
                }
            }

            foreach (var g in groups)
            {
                string oldGroup = g.GroupMain;
                DoTrimGroup(connections, oldGroup, selectedGroup);
            }
        }

        /// <summary>
        /// Rewrites each connection's main path by replacing currentGroup with its last segment
        /// when a group is being moved, or with nothing otherwise. For example, with currentGroup
        /// "A\\B" and a group selected, "A\\B\\C" becomes "B\\C". The connection's other Groups
        /// entries, after the first, are appended with ';'.
        /// </summary>
        private static void DoTrimGroup(IEnumerable<Connection> connections, string currentGroup, bool groupSelected)
        {
            if (currentGroup is null)
            {
                currentGroup = string.Empty;
            }

            string[] fragments = currentGroup.Split('\\');
            string selectedGroup = fragments[fragments.Length - 1];
            string firstGroup = fragments[0];

            // With no group being moved, the whole currentGroup text is removed from the path
            // instead of being reduced to its last segment.
            if (!groupSelected)
            {
                selectedGroup = string.Empty;
            }

            foreach (Connection connection in connections)
            {
                // Entries without a group stay at root level when no group name is being kept.
                if (string.IsNullOrEmpty(connection.Group) && string.IsNullOrEmpty(selectedGroup))
                {
                    connection.Group = string.Empty;
                    continue;
                }

                string[] model = connection.GroupMain.Split('\\');

                // Only entries whose first path segment matches the first segment of currentGroup
                // are rewritten; the rest are left as they are.
                if (model[0] != firstGroup)
                {
                    continue;
                }

                string[] groups = connection.Groups;
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    // String.Replace changes every occurrence of currentGroup in the main path,
                    // not only the leading one.
                    connection.Group = connection.GroupMain.Replace(currentGroup, selectedGroup);
                }
                for (int i = 1; i < groups.Length; i++)
                {
                    connection.Group = connection.Group + ";" + groups[i];
                }
            }
        }

        /// <summary>
        /// Picks the private-vault cache or the shared cache.
        /// </summary>
        private static Connection[] GetConnectionsCache(bool isPrivateVault)
        {
            Connection[] connections;
            if (isPrivateVault)
            {
                connections = PrivateConnectionService.ConnectionsCache;
            }
            else
            {
                connections = ConnectionService.ConnectionsCache;
            }

            return connections;
        }

        /// <summary>
        /// Drops non-group entries and, for each pair of group paths where one lies below the
        /// other, drops the deeper one, so only the outermost selected groups remain. For example,
        /// ["A", "A\\B", "C"] becomes ["A", "C"]: on the first pass, "A\\B" starts with "A\\" and
        /// is longer, so it is removed.
        /// </summary>
        private static Connection[] GetSelectedGroups(Connection[] currentSelection)
        {
            if (ArrayUtils.IsNullOrEmpty(currentSelection))
            {
                return new Connection[0];
            }

            var groups = currentSelection.ToList();

            for (int current = 0; current < currentSelection.Length - 1; current++)
            {
                var connection = currentSelection[current];
                if (connection.ConnectionType != ConnectionType.Group)
                {
                    groups.Remove(connection);
                    continue;
                }

                for (int next = 1; next < currentSelection.Length; next++)
                {
                    var loop = currentSelection[next];
                    if (loop.ConnectionType != ConnectionType.Group)
                    {
                        groups.Remove(loop);
                    }
                    else if (loop.GroupMain.StartsWith(connection.GroupMain + "\\") || connection.GroupMain.StartsWith(loop.GroupMain + "\\"))
                    {
                        if (connection.GroupMain.Length > loop.GroupMain.Length)
                        {
                            groups.Remove(connection);
                        }
                        else if(loop.GroupMain.Length > connection.GroupMain.Length)
                        {
                            groups.Remove(loop);
                        }
                    }
                }
            }

            return groups.ToArray();
        }

        /// <summary>
        /// Creates Default first and adds it as the first registry entry, then adds the other group
        /// type descriptors in a fixed order that Find relies on when it returns the first match.
        /// </summary>
        private static void Load()
        {
            Default = new GroupFolderConnectionTypeDescriptor();

            descriptors.Add(Default);
            descriptors.Add(new GroupWorkstationConnectionTypeDescriptor());
            descriptors.Add(new GroupServerConnectionTypeDescriptor());
            descriptors.Add(new GroupSiteConnectionTypeDescriptor());
            descriptors.Add(new GroupDeviceConnectionTypeDescriptor());
            descriptors.Add(new GroupPrinterConnectionTypeDescriptor());
            descriptors.Add(new GroupCustomerConnectionTypeDescriptor());
            descriptors.Add(new GroupCompanyConnectionTypeDescriptor());
            descriptors.Add(new GroupDatabaseConnectionTypeDescriptor());
            descriptors.Add(new GroupIdentityConnectionTypeDescriptor());
            descriptors.Add(new GroupDomainConnectionTypeDescriptor());
            descriptors.Add(new GroupSoftwareConnectionTypeDescriptor());
        }

        /// <summary>
        /// Callers must check splittedGroups before calling, because Hashtable.Add throws on a
        /// repeated key. Each segment that is not yet in groups has its FindConnectionGroup result
        /// added to result, and is then recorded so later paths skip it.
        /// </summary>
        private static void SplitGroup(string groupMain, Hashtable splittedGroups, Hashtable groups, List<Connection> result)
        {
            string[] splittedGroup = Connection.SplitGroup(groupMain);
            splittedGroups.Add(groupMain, groupMain);

            foreach (string group in splittedGroup)
            {
                if (!groups.ContainsKey(TrimSlash(group)))
                {
                    Connection c = ConnectionService.FindConnectionGroup(group, false);
                    result.Add(c);
                    groups.Add(TrimSlash(group), group);
                }
            }
        }

        /// <summary>
        /// Removes one trailing backslash, so "A\\" becomes "A" and "A\\\\" becomes "A\\". Null and
        /// empty values are returned unchanged. The result is typed as object only because it is
        /// used as a Hashtable key, where string equality still applies.
        /// </summary>
        private static object TrimSlash(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return item;
            }
            if (item.EndsWith("\\"))
            {
                return item.Substring(0, item.Length - 1);
            }
            return item;
        }
    }
}
