/*
 * Modal window whose builder root is "MainWindow" and whose content is a stack of management
 * pages. The constructor adds one titled page, a SecurityGroupsView bound to
 * SecurityManager.DefaultManager.
 */
using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Views.Management;
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    public class UserAndSecurityManagementWindow : BaseModalDialog
    {
        /// <summary>
        /// Child names under which pages are registered in the stack, so a page can be selected by
        /// name.
        /// </summary>
        const string USERS = "users";
        const string SECURITY_GROUPS = "securityGroups";
        const string VAULTS = "vaults";
        const string ROLES = "roles";
        const string LICENSES = "licenses";

        [Builder.Object] private readonly Stack stack;

        public UserAndSecurityManagementWindow() : this(BuilderHelper.CreateBuilder("Windows.UserAndSecurityManagementWindow"))
        {

        }

        private UserAndSecurityManagementWindow(Builder builder) : base(builder.GetObject("MainWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.stack.AddTitled(new SecurityGroupsView(SecurityManager.DefaultManager), SECURITY_GROUPS, UIResources.gbSecurityGroups);
        }
    }
}
