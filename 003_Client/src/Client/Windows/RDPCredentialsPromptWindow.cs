/*
 * Prompts for RDP credentials for one connection, prefilled with the user name and domain from the
 * connection's RDP settings. The password field always starts blank. Either button copies the
 * three entries into the public properties and hides the dialog, so the response code, Ok or
 * Cancel, is what tells the caller whether to use them.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public class RDPCredentialsPromptWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtUsername;

        [Builder.Object]
        private readonly Entry txtDomain;

        [Builder.Object]
        private readonly Entry txtPassword;

        [Builder.Object]
        private readonly Label lblTitle;

        [Builder.Object]
        private readonly Image imgCredential;

        private readonly Connection connection;

        public RDPCredentialsPromptWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows." + nameof(RDPCredentialsPromptWindow))){}

        private RDPCredentialsPromptWindow(Connection connection, Builder builder) : base(builder.GetObject("RDPCredentialsPromptWindow").Handle)
        {
			
            builder.Autoconnect(this);
            this.Translate();

            this.connection = connection;
            // The connection's name fills the placeholder in the localized prompt.
            this.lblTitle.Text = string.Format(MsgResources.PleaseEnterYourCredentialsForX, connection.Name);

            this.txtUsername.Text = this.connection.RDP.UserName;
            this.txtDomain.Text = this.connection.RDP.Domain;
        }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public string Domain { get; private set; }

        /// <summary>
        /// Cancel still fills Username, Password and Domain from the entries, so callers must check
        /// the response and not rely on the properties alone.
        /// </summary>
        public void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);

            this.Username = this.txtUsername.Text;
            this.Password = this.txtPassword.Text;
            this.Domain = this.txtDomain.Text;

            this.Hide();
        }

        public void OnOk(object sender, System.EventArgs args)
        {
            this.Username = this.txtUsername.Text;
            this.Password = this.txtPassword.Text;
            this.Domain = this.txtDomain.Text;

            this.Respond(ResponseType.Ok);
            this.Hide();
        }
    }
}
