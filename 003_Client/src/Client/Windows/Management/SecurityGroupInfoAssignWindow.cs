/*
 * Shows every user of the open data source in a list with a check box that is ticked when the
 * user's group list already holds this group's ID, and writes the new memberships back on OK.
 * LoadUsers fills storeUsers once, OnMemberToggled flips only the stored flag, and OnOk compares
 * each row's flag with the user's current groups to rebuild the list of users that need saving.
 * Nothing is saved until OK, and the group cache is reset only after every changed user has been
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Management
{
    /// <summary>
    /// Chooses the users that belong to a security group: each user of the data source with a check box; on OK the
    /// users whose membership changed are saved with their new groups.
    /// </summary>
    public class SecurityGroupInfoAssignWindow : BaseModalDialog
    {
        /// <summary>
        /// Column indexes of storeUsers; they must match the order in which LoadUsers passes values
        /// to AppendValues (member flag, shown name, user entity), because OnMemberToggled and OnOk
        /// read the cells back by these numbers.
        /// </summary>
        private const int COLUMN_MEMBER = 0;
        private const int COLUMN_NAME = 1;
        private const int COLUMN_USER = 2;

        [Builder.Object] private readonly Label lblGroupName;
        [Builder.Object] private readonly ListStore storeUsers;
        [Builder.Object] private readonly CellRendererToggle cellMember;

        private readonly GroupInfoEntity groupInfo;
        private readonly ISecurityManager manager;

        public SecurityGroupInfoAssignWindow(ISecurityManager manager, GroupInfoEntity groupInfo)
            : this(manager, groupInfo, BuilderHelper.CreateBuilder("Windows.Management.SecurityGroupInfoAssignWindow"))
        {
        }

        private SecurityGroupInfoAssignWindow(ISecurityManager manager, GroupInfoEntity groupInfo, Builder builder)
            : base(builder.GetObject("SecurityGroupInfoAssignWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.manager = manager;
            this.groupInfo = groupInfo;
            this.lblGroupName.Text = groupInfo.Name ?? string.Empty;
            this.cellMember.Toggled += this.OnMemberToggled;
            this.LoadUsers();
        }

        /// <summary>
        /// Null when no data source is open; LoadUsers then shows an empty list.
        /// </summary>
        private static SecuritySubDataSource Security => ConnectionService.DataSource?.Security;

        /// <summary>
        /// Membership is held as the text form of the group ID inside each user's group list, so
        /// every test below compares against this string, ignoring case.
        /// </summary>
        private string GroupID => this.groupInfo.ID.ToString();

        private void LoadUsers()
        {
            UserEntity[] users = Security?.GetUsers() ?? new UserEntity[0];
            // Users are sorted by name with the current culture, ignoring case; a user with no
            // security name sorts first and is shown with an empty name.
            foreach (UserEntity user in users.OrderBy(u => u.UserSecurity?.Name, StringComparer.CurrentCultureIgnoreCase))
            {
                bool member = user.GetGroups().Any(g => string.Equals(g, this.GroupID, StringComparison.OrdinalIgnoreCase));
                this.storeUsers.AppendValues(member, user.UserSecurity?.Name ?? string.Empty, user);
            }
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnMemberToggled(object sender, ToggledArgs args)
        {
            // The renderer reports the row as a path string; GetIter fails, and nothing changes,
            // when that path no longer points at a row.
            if (this.storeUsers.GetIter(out TreeIter iter, new TreePath(args.Path)))
            {
                this.storeUsers.SetValue(iter, COLUMN_MEMBER, !(bool)this.storeUsers.GetValue(iter, COLUMN_MEMBER));
            }
        }

        private void OnOk(object sender, EventArgs args)
        {
            var changed = new List<UserEntity>();
            this.storeUsers.Foreach((model, path, iter) =>
            {
                // The entity stored in the row is changed in place, so a user whose groups are
                // rewritten here keeps the new list in memory even if a later save fails.
                var user = (UserEntity)model.GetValue(iter, COLUMN_USER);
                bool member = (bool)model.GetValue(iter, COLUMN_MEMBER);
                List<string> groups = user.GetGroups().ToList();
                bool wasMember = groups.Any(g => string.Equals(g, this.GroupID, StringComparison.OrdinalIgnoreCase));
                // Only rows whose tick differs from the stored membership are touched; a user
                // ticked and then unticked again is left out of the save.
                if (member != wasMember)
                {
                    if (member)
                    {
                        groups.Add(this.GroupID);
                    }
                    else
                    {
                        // RemoveAll drops every copy of the ID, including copies that differ only
                        // by case.
                        groups.RemoveAll(g => string.Equals(g, this.GroupID, StringComparison.OrdinalIgnoreCase));
                    }

                    user.Groups = groups.ToArray();
                    changed.Add(user);
                }

                // Returning false tells Foreach to go on, so every row is visited.
                return false;
            });

            // Saving stops at the first failure and shows the user's name, and the dialog stays
            // open; users saved before that one stay saved.
            foreach (UserEntity user in changed)
            {
                var advancedData = new SecuritySubDataSource.SaveUserInfoAdvancedCustomData(false, false);
                if (Security.SaveUser(user, false, null, advancedData) == SaveDataRowResult.Fail)
                {
                    UIManager.ShowErrorMessage(string.Format(MsgResources.UnableToSaveUserX, user.UserSecurity?.Name));
                    return;
                }
            }

            // The cache is reset only after all saves succeed, so later reads of group data see
            // the new memberships.
            GroupInfoManager.ResetCache();
            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
