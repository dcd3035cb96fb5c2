/*
 * Modal prompt for a connection's username, domain and password. The constructor shows the
 * connection's name and large image and pre-fills username and domain from the connection's RDP
 * settings, leaving the password blank. Both buttons copy the three entries into the properties
 * before hiding, so callers read them after the dialog returns; until a button is pressed they are
 * null.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gdk;
using Gtk;
using System;

namespace Client.Windows
{
    public class VNCCredentialsPromptWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Label lblTitle;
        [Builder.Object] private readonly Image imgCredential;
        private readonly Connection connection;

        public VNCCredentialsPromptWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.VNCCredentialsPromptWindow"))
        {

        }

        /// <summary>
        /// The builder root object is looked up under the name "RDPCredentialsPromptWindow".
        /// </summary>
        private VNCCredentialsPromptWindow(Connection connection, Builder builder) : base(builder.GetObject("RDPCredentialsPromptWindow").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            this.lblTitle.Text = String.Format(MsgResources.PleaseEnterYourCredentialsForX, connection.Name);
            this.txtUsername.Text = this.connection.RDP.UserName;
            this.txtDomain.Text = this.connection.RDP.Domain;
            this.imgCredential.Pixbuf = (Pixbuf)connection.LargeImage;
        }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public string Domain { get; private set; }

        /// <summary>
        /// The entries are copied on cancel as well, so the properties hold what was typed
        /// whichever button closed the dialog.
        /// </summary>
        public void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);

            this.Username = this.txtUsername.Text;
            this.Password = this.txtPassword.Text;
            this.Domain = this.txtDomain.Text;

            this.Hide();
        }

        public void OnOk(object sender, EventArgs args)
        {
            this.Username = this.txtUsername.Text;
            this.Password = this.txtPassword.Text;
            this.Domain = this.txtDomain.Text;

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
