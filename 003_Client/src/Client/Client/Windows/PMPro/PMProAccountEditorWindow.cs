/*
 * Shows a modal dialog that edits one PMProToken's user name, workstation and token. The
 * constructor fills the entries from the given token and fills the user name drop-down with
 * distinct names from the other tokens. It also fills a blank user name or workstation with the
 * current user and machine. OnValueChanged keeps OK enabled only while all three entries are
 * non-empty, and OnOk writes the entries back into the token that PMProToken returns.
 */
using System;
using System.IO;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Gtk;

namespace Client.Windows.PMPro
{
    public class PMProAccountEditorWindow : BaseModalDialog
    {
        #region Private Fields

        [Builder.Object]
        private readonly Button butOk;
        [Builder.Object]
        private readonly ComboBox cbUsername;
        [Builder.Object]
        private readonly Entry txtUsername;
        [Builder.Object]
        private readonly Entry txtToken;
        [Builder.Object]
        private readonly Entry txtWorkstation;
        [Builder.Object]
        private readonly Label lblTitle;

        private readonly bool isNew;
        private readonly bool tokenOnly;
        private PMProToken[] tokens;

        #endregion

        #region Public Constructors

        public PMProAccountEditorWindow(PMProToken[] tokens, PMProToken currentToken, bool isNew, bool tokenOnly = false) : this(tokens, currentToken, isNew, tokenOnly, BuilderHelper.CreateBuilder("Windows.PMPro.PMProAccountEditorWindow")) { }

        private PMProAccountEditorWindow(
            PMProToken[] tokens,
            PMProToken currentToken,
            bool isNew, bool tokenOnly,
            Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect must run first because it fills the Builder.Object fields and wires the
            // callbacks, and every line below uses those fields.
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            this.isNew = isNew;
            this.tokenOnly = tokenOnly;
            this.tokens = tokens;
            PMProToken = currentToken;

            new PasswordVisibilityButton(builder.GetRawObject("butPasswordVisibility"), new Entry[] { txtToken });

            // With no token there is nothing to show or default, so the entries stay blank and
            // PMProToken stays null.
            if (currentToken == null)
                return;

            txtUsername.Text = currentToken.UserName;
            txtWorkstation.Text = currentToken.Workstation;
            txtToken.Text = currentToken.Token;

            // In token-only mode the user name and workstation come from the token, but the token
            // entry is cleared and the user name can't be changed, so only the token is asked for.
            if (tokenOnly)
            {
                lblTitle.Text = Daldevel.RemoteDesktopManager.Properties.MsgResources.TheAuthorizationTokenIsMissingForThisWorkstationPleaseProvideIt;
                txtToken.Text = string.Empty;

                txtUsername.Sensitive = false;
                cbUsername.Sensitive = false;
            }

            LoadUsernameList();

            // Defaults are written to both the token and the entry, because OnOk copies the
            // entries back. GetFileName keeps only the part after the last directory separator.
            if (string.IsNullOrEmpty(PMProToken.UserName))
            {
                PMProToken.UserName = System.IO.Path.GetFileName(SecurityManager.CurrentWindowsUserName);
                txtUsername.Text = System.IO.Path.GetFileName(SecurityManager.CurrentWindowsUserName);
            }

            if (string.IsNullOrEmpty(PMProToken.Workstation))
            {
                PMProToken.Workstation = Environment.MachineName;
                txtWorkstation.Text = Environment.MachineName;
            }
        }

        #endregion

        #region Public Properties

        public PMProToken PMProToken { get; }

        #endregion

        #region Private Methods

        private void LoadUsernameList()
        {
            if (tokens == null) {
                return;
            }
            // Grouping by UserName keeps the first token for each name, in order of first
            // appearance, so each name appears once in the drop-down. Nothing is added if the
            // combo's model isn't a ListStore.
            foreach (var token in tokens.GroupBy(t => t.UserName).Select(t => t.First()))
            {
                if (token != null)
                {
                    (cbUsername.Model as ListStore)
                        ?.AppendValues(token.UserName);
                }
            }
        }

        #region Callback

        private void OnBrowse(object sender, EventArgs args)
        {
            var host = UIManager.SelectHost();
            if (!string.IsNullOrEmpty(host))
                txtWorkstation.Text = host;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The entries are written into the same token instance given to the constructor, so
            // that object is changed in place.
            PMProToken.UserName = txtUsername.Text;
            PMProToken.Workstation = txtWorkstation.Text;
            PMProToken.Token = txtToken.Text;

            Respond((Gtk.ResponseType) Gtk.ResponseType.Ok);
            Hide();
        }

        private void OnValueChanged(object sender, EventArgs args)
        {
            butOk.Sensitive = !string.IsNullOrEmpty(txtUsername.Text)
                && !string.IsNullOrEmpty(txtWorkstation.Text)
                && !string.IsNullOrEmpty(txtToken.Text);
        }

        #endregion Callback

        #endregion Private Methods
    }
}
