/*
 * Asks for Secret Server credentials in a modal dialog prefilled with the organization, domain and
 * username. Depending on useRadius, only the normal password group or only the RADIUS password
 * group is visible. Each read of Credential packs all five fields, including the hidden password
 * entry, into a new SecretServerCredential.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers.SecretServer;
using Gtk;
using System;
using Daldevel.Utils;

namespace Client.Windows
{
    public class SecretServerPasswordWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtOrganization;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Entry txtRadiusPassword;
        [Builder.Object] private readonly Button butOpen;

        [Builder.Object] private readonly SizeGroup sgPassword;
        [Builder.Object] private readonly SizeGroup sgRadiusPassword;

        public SecretServerPasswordWindow(string organization, string domain, string username, bool useRadius) : this(organization, domain, username, useRadius, BuilderHelper.CreateBuilder("Windows.SecretServerPasswordWindow"))
        {
        }

        private SecretServerPasswordWindow(string organization, string domain, string username, bool useRadius, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            txtOrganization.Text = organization;
            txtDomain.Text = domain;
            txtUsername.Text = username;

            sgPassword.Widgets.ForEach(widget => widget.Visible = !useRadius);
            sgRadiusPassword.Widgets.ForEach(widget => widget.Visible = useRadius);
        }

        public SecretServerCredential Credential => new SecretServerCredential(txtOrganization.Text, txtDomain.Text, txtUsername.Text, txtPassword.Text, txtRadiusPassword.Text);

        /// <summary>
        /// Open is enabled only while the entry that raised the event contains text. A sender that
        /// is not an Entry leaves it disabled.
        /// </summary>
        private void OnPasswordChange(object sender, System.EventArgs args)
        {
            butOpen.Sensitive = !string.IsNullOrEmpty((sender as Entry)?.Text ?? string.Empty);
        }
    }
}
