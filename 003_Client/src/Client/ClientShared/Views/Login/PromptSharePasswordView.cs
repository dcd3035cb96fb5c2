/*
 * Modal prompt for a share passphrase. OK stores the entry text in Passphrase and Cancel stores an
 * empty string. Both respond and then hide the dialog without destroying it, leaving Passphrase
 * readable afterwards.
 */
using Client.Helpers;
using Client.Views.Controls;
using Client.Windows;
using System;
using Gtk;


namespace Client.Views.Login
{
    public class PromptSharePasswordView : BaseModalDialog
    {
        [Builder.Object] private readonly Entry txtPassword;

        private readonly PasswordVisibilityButton visibilityButton;

        public PromptSharePasswordView() : this(BuilderHelper.CreateBuilder("Views.Login.PromptSharePasswordView"))
        {

        }

        private PromptSharePasswordView(Builder builder) : base(builder.GetObject("PromptSharePassword").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            visibilityButton = new PasswordVisibilityButton(builder.GetObject("butTogglePasswordVisibility").Handle, txtPassword);
        }

        public string Passphrase { get; private set; }

        private void OnCancel(object sender, EventArgs args)
        {
            // After Cancel, Passphrase is empty rather than null.
            Passphrase = string.Empty;
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            Passphrase = txtPassword.Text;
            Respond(ResponseType.Ok);
            Hide();
        }
    }
}
