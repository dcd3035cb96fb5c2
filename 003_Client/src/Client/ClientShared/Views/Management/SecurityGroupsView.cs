/*
 * Management panel that lists security groups from an ISecurityManager and lets the user add,
 * edit, assign users to and delete them. Rows live in storeSecurityGroups, which the tree view
 * sees through filteredModel, hiding rows whose visible column is false, and then through a
 * TreeModelSort ordered by name. groupInfosList mirrors the loaded entities. RefreshSecurityGroups
 * is the shared reload path: it refetches from the manager, rebuilds both lists and restores the
 * selection by name, which also re-runs the search filter. Edits and deletes go through modal
 * windows and the manager, and each ends in a forced refresh.
 */
using Client.Helpers;
using Client.Windows.Management;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using Gdk;
using Gtk;
using System;
using System.Linq;

namespace Client.Views.Management
{
    public class SecurityGroupsView : Grid
    {
        [Builder.Object] private readonly Entry txtSearch;
        [Builder.Object] private readonly Button butEditSecurityGroup;
        [Builder.Object] private readonly Button butAssignUserAccess;
        [Builder.Object] private readonly Button butDeleteSecurityGroup;
        [Builder.Object] private readonly TreeView tvSecurityGroupList;
        [Builder.Object] private readonly TreeModelFilter filteredModel;
        [Builder.Object] private readonly ListStore storeSecurityGroups;
        [Builder.Object] private readonly CellRendererText cellDescription;
        /// <summary>
        /// Store columns are 0 pixbuf, 1 name, 2 description, 3 the entity itself and 4 the visible
        /// flag, matching the order of AppendValues in AddToList.
        /// </summary>
        private const int MODEL_NAME_COLUMN_ID = 1;

        private const int MODEL_ITEM_COLUMN_ID = 3;
        private const int MODEL_VISIBLE_COLUMN_ID = 4;

        private readonly TreeModelSort sortedModel;
        private readonly ISecurityManager manager;

        public SecurityGroupsView(ISecurityManager manager) : this(manager, BuilderHelper.CreateBuilder("Views.Management.SecurityGroupsView"))
        {

        }

        /// <summary>
        /// Mirrors the entities in the store; AddToList appends to both together, and
        /// EditOrAddGroupInfo uses it to tell a new entity from one already listed.
        /// </summary>
        private readonly SortableBindingList<GroupInfoEntity> groupInfosList = new SortableBindingList<GroupInfoEntity>();

        private SecurityGroupsView(ISecurityManager manager, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.manager = manager;

            cellDescription.Ellipsize = Pango.EllipsizeMode.End;

            FillLists(groupInfosList);

            // Tells the filter which boolean column decides whether a row is shown.
            if (tvSecurityGroupList.Model is TreeModelFilter filter)
            {
                filter.VisibleColumn = MODEL_VISIBLE_COLUMN_ID;
            }

            // From here the tree shows the filter wrapped in the sort, so iterators from the
            // view's model and selection belong to the sorted model.
            sortedModel = new TreeModelSort(filteredModel);
            tvSecurityGroupList.Model = sortedModel;
            sortedModel.SetSortColumnId(MODEL_NAME_COLUMN_ID, SortType.Ascending);

            // ToArray takes a copy first, because LoadList clears groupInfosList before AddToList
            // re-adds each item.
            LoadList(groupInfosList.ToArray());
            SelectFirstGroupInfo();
        }

        private bool IsGroupInfoSelected()
        {
            return tvSecurityGroupList.Selection.GetSelected(out _);
        }

        private void AddToList(GroupInfoEntity item)
        {
            groupInfosList.Add(item);
            // Every row starts visible until FilterGroupInfos applies the search text.
            storeSecurityGroups.AppendValues(item.SmallImage.ToPixbuf(), item.Name, item.Description, item, true);
        }

        private void LoadList(GroupInfoEntity[] groupInfoListItems)
        {
            if (groupInfosList == null)
            {
                return;
            }

            storeSecurityGroups.Clear();
            groupInfosList.Clear();
            groupInfoListItems?.ForEach(AddToList);
        }

        private void FillLists(SortableBindingList<GroupInfoEntity> source)
        {
            // A null result from the manager counts as no groups. Items are only appended, so
            // callers clear the list first to avoid duplicates.
            GroupInfoEntity[] groupInfos = manager.GetAllGroupInfos() ?? new GroupInfoEntity[0];
            foreach (GroupInfoEntity groupInfo in groupInfos)
            {
                source.Add(groupInfo);
            }
        }

        private void FilterGroupInfos()
        {
            // Returning false from the callback keeps the walk going over every row.
            storeSecurityGroups.Foreach((model, path, iter) =>
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                {
                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, true);
                }
                else
                {
                    var item = (GroupInfoEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);

                    // Case-insensitive substring match on name or description; for example the
                    // search "adm" matches a group named "Admins", since "ADMINS" contains "ADM".
                    var result = item.Name.ToUpper().Contains(txtSearch.Text.ToUpper()) ||
                                 item.Description.ToUpper().Contains(txtSearch.Text.ToUpper());

                    model.SetValue(iter, MODEL_VISIBLE_COLUMN_ID, result);
                }

                return false;
            });
            // If no row is selected after filtering, the first visible row in sort order is
            // selected.
            if (!IsGroupInfoSelected())
            {
                SelectFirstGroupInfo();
            }
        }

        private void SelectGroupInfo(string groupName)
        {
            if (groupName == null)
            {
                return;
            }
            // Linear scan over the sorted, filtered rows; the first row whose name equals
            // groupName exactly is selected and scrolled to the top.
            if (tvSecurityGroupList.Model.GetIterFirst(out TreeIter iter))
            {
                do
                {
                    if ((string)tvSecurityGroupList.Model.GetValue(iter, MODEL_NAME_COLUMN_ID) == groupName)
                    {
                        tvSecurityGroupList.Selection.SelectIter(iter);
                        tvSecurityGroupList.ScrollToCell(tvSecurityGroupList.Model.GetPath(iter), null, true, 0, 0);
                        break;
                    }
                }
                while (tvSecurityGroupList.Model.IterNext(ref iter));
            }

            // Re-applies the search after a reload; if the named group was not found, this also
            // selects the first visible row.
            FilterGroupInfos();
        }

        private void SelectFirstGroupInfo()
        {
            if (tvSecurityGroupList.Model.GetIterFirst(out TreeIter iter))
            {
                tvSecurityGroupList.Selection.SelectIter(iter);
            }
        }

        private bool ProcessSaveGroup(GroupInfoEntity groupInfo, SaveDataRowResult saveDataRowResult)
        {
            // None means the save failed: show an error and return false so no follow-up runs.
            // Inserted and Updated each write a log entry; any other result returns true without
            // logging.
            switch (saveDataRowResult)
            {
                case SaveDataRowResult.None:
                    UIManager.ShowErrorMessage(MsgResources.UnableToSaveGroup);
                    return false;

                case SaveDataRowResult.Inserted:
                    manager.LogGroupAdded(groupInfo);
                    break;

                case SaveDataRowResult.Updated:
                    manager.LogGroupEdited(groupInfo);
                    break;
            }

            return true;
        }

        private void AssignUserGroupInfo(GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
            {
                return;
            }

            var dialog = new SecurityGroupInfoAssignWindow(manager, groupInfo);

            try
            {
                // The finally block refreshes the list and destroys the window even if Run throws.
                dialog.Run();
            }
            finally
            {
                RefreshSecurityGroups(true);
                dialog.Destroy();
            }
        }

        private void EditOrAddGroupInfo(GroupInfoEntity groupInfo)
        {
            if (groupInfo == null)
            {
                return;
            }

            var dialog = new SecurityGroupInfoWindow(manager, groupInfo);

            // Any response other than OK, including closing the window, discards the edit without
            // saving.
            if (dialog.Run() != (int)ResponseType.Ok)
            {
                dialog.Destroy();
                return;
            }

            dialog.Destroy();


            // Only a successful save continues here. An entity created by OnAdd is not yet in
            // groupInfosList, so it is added, the list is reloaded, the new group is selected and
            // the assign-users window opens straight away.
            if (ProcessSaveGroup(groupInfo, manager.SaveGroupInfo(groupInfo)))
            {
                if (!groupInfosList.Contains(groupInfo))
                {
                    groupInfosList.Add(groupInfo);
                    RefreshSecurityGroups(true);
                    SelectGroupInfo(groupInfo.Name);
                    AssignUserGroupInfo(groupInfo);
                }
            }

            // Runs whether or not the save succeeded, so the list is reloaded from the manager in
            // every case.
            RefreshSecurityGroups(true);
        }

        private void DeleteGroupInfo(GroupInfoEntity groupInfo)
        {
             if (groupInfo == null)
             {
                return;
             }

             if (UIManager.ShowYesNoQuestionMessage(string.Format(MsgResources.DoYouReallyWantToDeleteTheGroupX,groupInfo.Name)) != System.Windows.Forms.DialogResult.Yes)
             {
                return;
             }

             // The delete is logged only when the manager reports success; the local list is
             // updated and reloaded either way.
             if (manager.DeleteGroupInfo(groupInfo.ID.ToGuid()))
             {
                manager.LogGroupDeleted(groupInfo);
             }

             groupInfosList.Remove(groupInfo);
             RefreshSecurityGroups(true);
             SelectFirstGroupInfo();
        }

        private void RefreshSecurityGroups(bool forceRefresh, bool useCache = false)
        {
            // Without the ManageGroups right nothing is reloaded and the selection is left
            // unchanged.
            if (!SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.ManageGroups))
            {
                return;
            }

            if (forceRefresh)
            {
                // A forced refresh also resets the connection cache before the groups are fetched
                // again.
                ConnectionManager.ResetCache();
            }

            // The selected name is captured before the store is cleared so that it can be
            // reselected afterwards.
            var currentGroupInfoName = GetSelectedGroupInfo()?.Name;

            // With the default useCache of false this always reloads; only useCache true,
            // forceRefresh false and a non-null list skip it.
            if ( forceRefresh || !useCache || groupInfosList == null)
            {
                groupInfosList?.Clear();
                FillLists(groupInfosList);
                LoadList(groupInfosList?.ToArray());
            }

            SelectGroupInfo(currentGroupInfoName);
        }

        private void OnAdd(object sender, EventArgs args)
        {
            // A new entity whose ID is a fresh Guid; its absence from groupInfosList is what marks
            // it as new.
            EditOrAddGroupInfo(new GroupInfoEntity { ID = Guid.NewGuid() });
        }

        private void OnEdit(object sender, EventArgs args)
        {
            EditOrAddGroupInfo(GetSelectedGroupInfo());
        }

        private void OnAssign(object sender, EventArgs args)
        {
            AssignUserGroupInfo(GetSelectedGroupInfo());
        }

        private void OnDelete(object sender, EventArgs args)
        {
            DeleteGroupInfo(GetSelectedGroupInfo());
        }

        private void OnRefresh(object sender, EventArgs args)
        {
            RefreshSecurityGroups(true);
            // Also covers the case where nothing was selected before the refresh, since
            // SelectGroupInfo returns early on a null name without filtering.
            FilterGroupInfos();
        }

        private void OnRowActivated(object sender, RowActivatedArgs args)
        {
            EditOrAddGroupInfo(GetSelectedGroupInfo());
        }

        private void OnFilterTextChanged(object sender, EventArgs args)
        {
            FilterGroupInfos();
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            // Edit, assign and delete all need a selected row, so they are enabled and disabled
            // together.
            butAssignUserAccess.Sensitive = butDeleteSecurityGroup.Sensitive = butEditSecurityGroup.Sensitive = IsGroupInfoSelected();
        }

        private GroupInfoEntity GetSelectedGroupInfo()
        {
            if (tvSecurityGroupList.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
            {
                // Column 3 holds the entity object stored by AddToList, so that object is
                // returned.
                return (GroupInfoEntity)model.GetValue(iter, MODEL_ITEM_COLUMN_ID);
            }

            return null;
        }
    }
}
