/*
 * Edits the name and description of a security group in place on the passed entity. Cancel leaves
 * the entity untouched, while OK first requires a non-empty trimmed name that the duplicate check
 * does not flag, then writes the fields and the dates.
 */
using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows.Management
{
    /// <summary>Edits the name and description of a security group; OK only with a name no other group has.</summary>
    public class SecurityGroupInfoWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly TextView txtDescription;

        private readonly GroupInfoEntity groupInfo;
        private readonly ISecurityManager manager;

        public SecurityGroupInfoWindow(ISecurityManager manager, GroupInfoEntity groupInfo)
            : this(manager, groupInfo, BuilderHelper.CreateBuilder("Windows.Management.SecurityGroupInfoWindow"))
        {
        }

        private SecurityGroupInfoWindow(ISecurityManager manager, GroupInfoEntity groupInfo, Builder builder)
            : base(builder.GetObject("SecurityGroupInfoWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.manager = manager;
            this.groupInfo = groupInfo;
            // The fields are filled from the entity, but nothing is written back until OnOk passes
            // its checks.
            this.txtName.Text = groupInfo.Name ?? string.Empty;
            this.txtDescription.Buffer.Text = groupInfo.Description ?? string.Empty;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // Surrounding spaces are dropped before the checks and before storing, so "  Admins "
            // is both checked and saved as "Admins".
            string name = this.txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                UIManager.ShowValidationMessage(MsgResources.GroupNameIsRequired);
                return;
            }

            // The group's own ID is passed alongside the name, and a match makes the dialog show a
            // message and stay open.
            if (GroupInfoManager.DuplicateExists(name, this.groupInfo.ID, this.manager))
            {
                UIManager.ShowValidationMessage(MsgResources.AGroupWithThisNameAlreadyExists);
                return;
            }

            this.groupInfo.Name = name;
            // Unlike the name, the description is stored exactly as typed, without trimming.
            this.groupInfo.Description = this.txtDescription.Buffer.Text;
            this.groupInfo.ModifiedDate = DateTime.Now;
            // A group that has never been saved gets a creation date equal to this first
            // modification time; existing dates are kept.
            if (this.groupInfo.CreationDate == null)
            {
                this.groupInfo.CreationDate = this.groupInfo.ModifiedDate;
            }

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
