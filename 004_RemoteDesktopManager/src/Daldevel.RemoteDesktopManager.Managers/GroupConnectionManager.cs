/*
 * Builds the folder lists that connection trees display, and moves or copies entries between
 * folders. Folders are backslash-separated paths held in each entry's GroupMain. The list builders
 * pick qualifying entries, expand each path into all its ancestor folders through SplitGroup, drop
 * duplicates with Hashtables, and then order the result with SortGroup. MoveConnections resolves
 * the selected folder paths to folder records and asks the user to confirm when names clash or a
 * folder would land inside itself. Nested local functions then rewrite Group and GroupMain
 * recursively and save the collected entries in reverse order.
 */
using Daldevel.IdentityModel;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using GLib;
using Gtk;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IntTag = Client.IntTag;
using StringTag = Client.StringTag;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionManager
    {
        #region Connections

        /// <summary>
        /// A null array yields an empty list. The first pass keeps only the first VirtualFolder
        /// record for each path. The second pass expands the path of each distinct GroupMain into
        /// its ancestor folders, skipping any already recorded in hash.
        /// </summary>
        public static List<Connection> GetConnectionGroupList(Connection[] connections, bool showCredentialGroupOnly = false, bool loadCredentialsInSessions = true)
        {
            var result = new List<Connection>();
            if (connections == null) return result;
            var hash = new Hashtable();
            foreach (var connection in connections)
            {
                if (string.IsNullOrEmpty(connection.GroupMain)) continue;
                // Trimming the trailing backslash makes "A\B\" and "A\B" count as the same folder
                // key.
                var c = TrimSlash(connection.GroupMain);
                if (connection.ConnectionType == ConnectionType.VirtualFolder && !hash.ContainsKey(c))
                {
                    result.Add(connection);
                    hash.Add(c, connection.GroupMain);
                }
            }

            var splittedGroups = new Hashtable();
            foreach (var connection in connections)
            {
                if (string.IsNullOrEmpty(connection.GroupMain)) continue;
                if (splittedGroups.ContainsKey(connection.GroupMain)) continue;

                // Because && binds tighter than ||, the two flags only decide whether credential
                // entries contribute their folders.
                if (connection.IsSessionType(true) || connection.IsGroupType(true) || connection.IsDataEntryType(true) || (showCredentialGroupOnly || loadCredentialsInSessions) && connection.IsCredentialType(true))
                {
                    SplitGroup(connection.GroupMain, splittedGroups, hash, result);
                }
            }

            DoSortGroup(result);
            return result;
        }

        /// <summary>
        /// Scans the main or private-vault cache and returns entries in currentGroup or any folder
        /// beneath it that also pass the filter. A NullReferenceException during the scan is
        /// logged, and an empty array is returned.
        /// </summary>
        public static Connection[] GetConnectionListInGroup(string currentGroup, bool excludeGroup, string filter = "", bool isPrivateVault = false)
        {
            var result = new List<Connection>();
            var caseInsensitiveFilter = FilterManager.ToCaseInsensitiveFilter(filter);

            // Matching on the slash-terminated prefix keeps sibling folders out. For currentGroup
            // "A", the entries "A" and "A\B" pass, while "AB" does not.
            var parentGroup = StringUtils.EnsureTraillingSlash(currentGroup);

            Connection[] connectionsCache;

            try
            {
                connectionsCache = isPrivateVault ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache;

                for (var i = 0; i < connectionsCache.Length; i++)
                {
                    var entry = connectionsCache[i];
                    if (entry == null) continue;

                    var group = entry.GroupMain;
                    if (string.IsNullOrEmpty(group)) continue;
                    if (string.IsNullOrEmpty(entry.NameFormatted)) continue;
                    if (excludeGroup && entry.ConnectionType == ConnectionType.VirtualFolder) continue;
                    if (group != currentGroup && !group.StartsWith(parentGroup)) continue;
                    if (!FilterManager.IncludeFilter(entry, caseInsensitiveFilter)) continue;
                    result.Add(entry);
                }

                connectionsCache = result.ToArray();
            }
            catch (NullReferenceException e)
            {
                LogManager.LogDebug(e);
                connectionsCache = new Connection[0];
            }

            return connectionsCache;
        }

        /// <summary>
        /// Collects the folders of credential entries, and of entries whose group details are
        /// marked credential-only, then sorts them with the same ordering as the other lists.
        /// </summary>
        public static List<Connection> GetCredentialGroupList(Connection[] connections)
        {
            var result = new List<Connection>();
            var hash = new Hashtable();
            var splittedGroups = new Hashtable();
            foreach (var connection in connections)
            {
                if ((!string.IsNullOrEmpty(connection.GroupMain) && connection.ConnectionType == ConnectionType.CredentialEntry)
                    || connection.GroupDetails.IsCredendialOnly)
                {
                    if (splittedGroups.ContainsKey(connection.GroupMain)) continue;

                    SplitGroup(connection.GroupMain, splittedGroups, hash, result);
                }
            }

            DoSortGroup(result);
            return result;
        }

        /// <summary>
        /// Returns the folders the current user may add to. SecurityManager.CanAdd is awaited
        /// synchronously through Result. A null or empty input, or a null includeConnection, gives
        /// an empty array.
        /// </summary>
        public static Connection[] GetAvailableGroups(Connection[] allConnections, Connection includeConnection)
        {
            if (ArrayUtils.IsNullOrEmpty(allConnections) || includeConnection == null) return new Connection[0];

            var groupConnections = allConnections.Where(c => c.ConnectionType == ConnectionType.VirtualFolder && SecurityManager.CanAdd(c).Result).ToArray();
            // If no permitted folder has the same GroupMain as includeConnection (ignoring case),
            // it is appended so that entry's own folder can still be chosen.
            if (groupConnections.All(g => string.Compare(g.GroupMain, includeConnection.GroupMain, StringComparison.OrdinalIgnoreCase) != 0))
            {
                groupConnections = groupConnections.Union(new[] { includeConnection }).ToArray();
            }

            return groupConnections;
        }

        /// <summary>
        /// Expands the folder paths of SessionTool entries that have a GroupMain, each distinct
        /// path once, and sorts the result.
        /// </summary>
        public static List<Connection> GetSessionToolGroupList(Connection[] connections)
        {
            var result = new List<Connection>();
            var hash = new Hashtable();
            var splittedGroups = new Hashtable();
            foreach (var connection in connections)
            {
                if (string.IsNullOrEmpty(connection.GroupMain) || connection.ConnectionType != ConnectionType.SessionTool)
                {
                    if (!connection.GroupDetails.IsSessionToolOnly) continue;
                }
                else if (!splittedGroups.ContainsKey(connection.GroupMain))
                {
                    SplitGroup(connection.GroupMain, splittedGroups, hash, result);
                }
            }

            DoSortGroup(result);
            return result;
        }

        /// <summary>
        /// Moves, or with copy set duplicates, the selected folders and entries into newGroup. The
        /// selection is first turned into a list of folder records and entries. MoveFolder then
        /// rewrites them recursively and gathers them in connectionsToSave, which is saved at the
        /// end.
        /// </summary>
        public static void MoveConnections(BaseConnectionDataSource datasource, IConnectionSource source, string newGroup, Connection[] connections, string[] groups, int tagColumn, bool copy = false)
        {
            // Reports whether destination lies strictly inside movedFolder. For destination
            // "A\B\C" and movedFolder "A\B", the lengths are 3 > 2 and both segments match, so it
            // returns true. An equal path returns false.
            bool DetectUnmovable(string destination, string movedFolder)
            {
                var splittedDestination = destination.Split(new[] { '\\' });
                var splittedMoveFolder = movedFolder.Split(new[] { '\\' });

                if (splittedDestination.Length <= splittedMoveFolder.Length) return false;

                for (int i = 0; i < splittedMoveFolder.Length; i++)
                {
                    if (splittedDestination[i] != splittedMoveFolder[i]) return false;
                }

                return true;
            }         

            // Marks folder records created on the fly below. Entries whose Tag is this marker are
            // never added to connectionsToSave.
            var virtualFolderTag = "{68F45605-9DE7-473B-80DE-EB263D0AC299}";
            
            var unmovableFolders = new List<string>();
            var groupsToMoveNames = new List<string>();

            var groupsToMove = new List<Connection>();
            foreach (var group in groups)
            {
                // Skips the destination itself, and any folder inside one already queued, because
                // moving the parent moves its contents recursively.
                if (group == newGroup || groupsToMove.Any(x => group == x.Group || group.StartsWith(StringUtils.EnsureTraillingSlash(x.Group)))) continue;
                if (DetectUnmovable(newGroup, group))
                {
                    unmovableFolders.Add(group);
                    continue;
                }

                // Uses the stored folder record from the active vault. If none exists, a record is
                // built, named after the last path segment and tagged as synthetic.
                var conn = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.FindConnectionGroup(group, true) : ConnectionManager.FindConnectionGroup(group, true);
                if (conn == null)
                {
                    conn = ConnectionManager.CreateGroupConnection(group);
                    conn.Name = group.Split('\\').Last();
                    conn.Tag = virtualFolderTag;
                }
                groupsToMove.Add(conn);

                groupsToMoveNames.Add(conn.Group);
            }

            // Declining the warning about an existing same-named folder in the destination returns
            // before anything is changed.
            if (GetConnectionListInGroup(newGroup, false).Where(x => x.ConnectionType == ConnectionType.VirtualFolder && x.GroupMain == newGroup).Where(x => groupsToMoveNames.Contains(x.Group)).Any())
            {
                if (UIService.ShowYesNoWarningMessage(MsgResources.AFolderOfTheSameNameAlreadyExistsAreYouSureYouWantToContinue) != DialogResult.Yes)
                {
                    return;
                }
            }
 
            // Adds the selected non-folder entries, except those whose Group equals one of the
            // selected folder paths.
            foreach (var c in connections.Where(c => !groups.Contains(c.Group)))
            {
                groupsToMove.Add(c);
            }
            
            // Parent-into-child folders were already dropped from the queue. OK moves the rest,
            // and Cancel aborts.
            if (unmovableFolders.Any())
            {
                if (UIService.ShowOKCancelWarningMessage(MsgResources.YouCannotMoveAParentFolderToItsChildFolder) ==
                    DialogResult.Cancel)
                {
                    return;
                }
            }

            var connectionsToSave = new List<Connection>();

            // For a folder entry, the new path is group + "\" + Name with outer backslashes
            // trimmed, so "A" and "F" give "A\F". Its direct subfolders and its own entries,
            // gathered from the old path, are then moved recursively with the old GroupMain as the
            // segment to replace.
            void MoveFolder(string group, Connection[] entries, string oldGroup)
            {
                foreach (var entry in entries)
                {
                    if (entry == null) continue;
                    string[] groupsToChange;
                    Connection c;
                    if (entry.IsGroupType(true))
                    {
                        var ngroup = (group + "\\" + entry.Name).Trim('\\');
                        
                        c = copy ? entry.Clone(false, true) : entry;
                        Connection[] virtualGroupChildren = GetConnectionListInGroup(entry.Group, false, string.Empty, PrivateConnectionManager.IsCurrent);
                        virtualGroupChildren = virtualGroupChildren.Where(x => (x.IsGroupType(true) && x.ParentGroupName == entry.Group)
                                                                               || (!x.IsGroupType(true) && x.GroupMain == entry.Group && x != entry)).ToArray();
                        var oldGr = c.GroupMain;
                        c.Group = ngroup;
                        c.ResetGroupMain(ngroup);
                        MoveFolder(c.GroupMain, virtualGroupChildren, oldGr);
                        
                        //If it is not the last entry of a virtual folder
                        if (GetConnectionListInGroup(group, false, string.Empty, PrivateConnectionManager.IsCurrent).Any(x => x.ConnectionType == ConnectionType.VirtualFolder && x.Group == entry.Group && x.ID != entry.ID)
                            //and it is not a new virtual folder
                            && entry.Tag as string != virtualFolderTag)
                        {
                            // When moving, c is entry itself, so the marker set here also keeps it
                            // out of connectionsToSave below.
                            ConnectionManager.DeleteConnection(datasource, c);
                            c.Tag = virtualFolderTag;
                        }
                    }
                    else
                    {
                        // Reloads the entry from the active vault, or clones it when copying.
                        // Entries no longer found are skipped.
                        c = PrivateConnectionManager.IsCurrent ? copy ? PrivateConnectionManager.FindConnection(entry.ID, null)?.Clone(false, true) : PrivateConnectionManager.FindConnection(entry.ID, null) :
                                                                 copy ? ConnectionManager.FindConnection(entry.ID, null)?.Clone(false, true) : ConnectionManager.FindConnection(entry.ID, null);
                        if (c == null) continue;
                        // At top level, the groups to replace come from the tree selection. In
                        // recursion, they are the parent folder's old path.
                        groupsToChange = oldGroup == null ? GetGroupsToChange(entry, group) : oldGroup.ToSingleArray();
                        // Group may list several ';'-separated folders, and only the first match
                        // is replaced. For Group "A;B", with "B" replaced by "C", the result is
                        // "A;C". GroupMain follows only if it was that segment.
                        var t = c.Group.Split(';');
                        for (var index = 0; index < t.Length; index++)
                        {
                            if (groupsToChange != null && groupsToChange.Contains(t[index]))
                            {
                                if (c.GroupMain == t[index])
                                    c.ResetGroupMain(group);
                                t[index] = group;
                                break;
                            }
                        }

                        // Copies get a name from FormatCopyName for the target folder. Moved
                        // entries keep their name.
                        c.Name = copy ? ConnectionManager.FormatCopyName(entry.Name, entry.ConnectionType, group) : entry.Name;

                        // Distinct collapses a duplicate created when the destination was already
                        // listed, so "A;A" becomes "A".
                        c.Group = string.Join(";", t.Distinct());
                    }

                    if (entry.Tag as string != virtualFolderTag)
                        connectionsToSave.Add(c);
                }
            }

            MoveFolder(newGroup, groupsToMove.ToArray(), null);

            // Children are collected before their folder during the recursion, so reversing saves
            // each folder before its contents.
            connectionsToSave.Reverse();
            connectionsToSave.ForEach(x => ConnectionManager.SaveConnection(datasource, x, null, ConnectionDataSourceDestination.None, true));

            // Returns null when the source is not a Gtk.TreeView, which leaves Group untouched.
            // Otherwise, for each selected row showing this connection under a parent other than
            // parent, it returns that parent's value. A parent carrying an IntTag of 0 maps to an
            // empty string.
            string[] GetGroupsToChange(Connection connection, string parent)
            {
                var source1 = source as Gtk.TreeView;
                if (source1 == null) return null;

                var preparedModel = source1.PrepareTreeModelFilter();
                return source1.Selection.GetSelectedRows(out _).Where(x => (GetTreeModelFilterValue(x, preparedModel) as Connection)?.ID == connection.ID && (GetTreeModelFilterParentValue(x, preparedModel) as StringTag)?.Value != parent)
                                     .Select(x => (GetTreeModelFilterParentValue(x, preparedModel) as IntTag)?.Value == 0 ? string.Empty : (GetTreeModelFilterParentValue(x, preparedModel) as StringTag)?.Value)
                                     .ToArray();
            }

            // Reads the tagColumn value of the row at path through the filter model. It returns
            // null if the path does not resolve.
            object GetTreeModelFilterValue(TreePath path, TreeModelFilter model)
            {
                if (model.GetIterFromString(out var pathIter, path?.ToString()))
                {
                    return model.GetValue(pathIter, tagColumn);
                }

                return null;
            }

            // Returns the tagColumn value of the row's parent, or null for a top-level row.
            object GetTreeModelFilterParentValue(TreePath path, TreeModelFilter model)
            {
                if (model.GetIterFromString(out var pathIter, path.ToString()) && model.IterParent(out var pathIterParent, pathIter))
                {
                    return GetTreeModelFilterValue(model.GetPath(pathIterParent), model);
                }

                return null;
            }
        }

        /// <summary>
        /// Any exception thrown while sorting is swallowed, leaving the list in whatever order Sort
        /// produced.
        /// </summary>
        private static void DoSortGroup(List<Connection> groupArray)
        {
            try
            {
                groupArray.Sort(SortGroup);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Null entries sort first, and folders come before other entries. Among entries with
        /// different parents, one inside the other's folder sorts after it, and otherwise the
        /// parent paths are compared. When two folders share a parent, higher SortPriority comes
        /// first. Remaining ties are ordered by GroupMain.
        /// </summary>
        private static int SortGroup(Connection connectionA, Connection connectionB)
        {
            if (connectionA == null && connectionB == null) return 0;
            if (connectionA == null) return -1;
            if (connectionB == null) return 1;
            if (connectionA.ConnectionType == ConnectionType.VirtualFolder && connectionB.ConnectionType != ConnectionType.VirtualFolder) return -1;
            if (connectionB.ConnectionType == ConnectionType.VirtualFolder && connectionA.ConnectionType != ConnectionType.VirtualFolder) return 1;

            var parentGroupA = GroupConnectionTypeManager.GetParentGroup(connectionA.GroupMain);
            var parentGroupB = GroupConnectionTypeManager.GetParentGroup(connectionB.GroupMain);

            if (parentGroupA != parentGroupB)
            {
                // A's parent path starting with B's full path means A sits inside B, so A goes
                // after it.
                if (parentGroupA.StartsWith(StringUtils.NullToEmpty(connectionB.GroupMain)))
                {
                    return 1;
                }

                if (parentGroupB.StartsWith(StringUtils.NullToEmpty(connectionA.GroupMain)))
                {
                    return -1;
                }

                return SortString(parentGroupA, parentGroupB);
            }

            if (connectionA.ConnectionType == ConnectionType.VirtualFolder && connectionB.ConnectionType == ConnectionType.VirtualFolder)
            {
                var sortPriorityA = connectionA.SortPriority;
                var sortPriorityB = connectionB.SortPriority;

                if (connectionA.ConnectionType != ConnectionType.VirtualFolder)
                    sortPriorityA = 0;

                if (connectionB.ConnectionType != ConnectionType.VirtualFolder)
                    sortPriorityB = 0;

                if (sortPriorityA > sortPriorityB)
                {
                    return -1;
                }

                if (sortPriorityA < sortPriorityB)
                {
                    return 1;
                }
            }

            return SortString(connectionA.GroupMain, connectionB.GroupMain);
        }

        /// <summary>
        /// Empty strings sort first. Otherwise the comparison is ordinal or alphanumeric, depending
        /// on UseDefaultSort.
        /// </summary>
        private static int SortString(string groupA, string groupB)
        {
            if (string.IsNullOrEmpty(groupA) && string.IsNullOrEmpty(groupB)) return 0;
            if (string.IsNullOrEmpty(groupA)) return -1;
            if (string.IsNullOrEmpty(groupB)) return 1;

            return OptionManager.Options.UseDefaultSort ? string.Compare(StringUtils.NullToEmpty(groupA), StringUtils.NullToEmpty(groupB), StringComparison.Ordinal)
                                                        : AlphaNumericComparator.Compare(StringUtils.NullToEmpty(groupA), StringUtils.NullToEmpty(groupB));
        }

        /// <summary>
        /// Records groupMain as processed. Hashtable.Add throws on a duplicate key, so callers
        /// check ContainsKey first. It then appends the looked-up folder record for each path part
        /// not yet in groups.
        /// </summary>
        private static void SplitGroup(string groupMain, Hashtable splittedGroups, Hashtable groups, List<Connection> result)
        {
            var allparts = Connection.SplitGroup(groupMain);
            splittedGroups.Add(groupMain, groupMain);
            foreach (string folder in allparts)
            {
                if (!groups.ContainsKey(folder))
                {
                    var newConnection = ConnectionManager.FindConnectionGroup(folder, false);

                    result.Add(newConnection);
                    groups.Add(folder, folder);
                }
            }
        }
        /// <summary>
        /// Removes only one trailing backslash, so "A\\" becomes "A\".
        /// </summary>
        private static string TrimSlash(string item)
        {
            if (string.IsNullOrEmpty(item)) return item;
            if (item.EndsWith("\\")) return item.Substring(0, item.Length - 1);
            return item;
        }

        /// <summary>
        /// Refilter brings the filter up to date before its rows are read. It returns null when the
        /// model is not a TreeModelFilter.
        /// </summary>
        internal static TreeModelFilter PrepareTreeModelFilter(this Gtk.TreeView treeView)
        {
            var model = treeView.Model as TreeModelFilter;
            model?.Refilter();
            return model;
        }
        #endregion
    }
}
