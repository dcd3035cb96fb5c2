/*
 * Asks for a private key passphrase in a modal dialog. The open button responds Ok and the cancel
 * button responds Cancel, and both only hide the dialog, so Passphrase can still read the entry
 * afterwards.
 */
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    public class PrivateKeyPassphraseWindow: BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtPassphrase;

        public PrivateKeyPassphraseWindow() : this(BuilderHelper.CreateBuilder("Windows." + nameof(PrivateKeyPassphraseWindow))){}

        /// <summary>
        /// Read live from the entry on each access, not stored when the user confirms.
        /// </summary>
        public string Passphrase => txtPassphrase.Text;

        private PrivateKeyPassphraseWindow(Builder builder) : base(builder.GetObject("PrivateKeyPassphraseWindow").Handle)
        {
			
            builder.Autoconnect(this);
            this.Translate();
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOpen(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            Hide();
        }
    }
}
