/*
 * Modal dialog with two editable entries, friendly name and friendly text, and OK and Cancel
 * buttons whose captions come from the caller. FriendlyName and FriendlyText read and write the
 * entries directly, so callers can seed them after construction and read them after the dialog
 * answers. OK and Cancel each respond with their own type and then hide the dialog.
 */
using Client.Helpers;
using Gtk;
using Client;
using Daldevel.RemoteDesktopManager.Managers;
using System.Timers;

namespace Client.Windows
{
    public class WaykAuthChallengeDialog : BaseModalDialog
    {
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butCancel;
        [Builder.Object] private readonly Label lblPfp;
        [Builder.Object] private readonly Label lblFriendlyName;
        [Builder.Object] private readonly Label lblFriendlyText;
        [Builder.Object] private Entry txtFriendlyName;
        [Builder.Object] private Entry txtFriendlyText;

        public string FriendlyName
        {
            set
            {
                this.txtFriendlyName.Text = value;
            }
            get
            {
                return this.txtFriendlyName.Text;
            }
        }

        public string FriendlyText
        {
            set
            {
                this.txtFriendlyText.Text = value;
            }
            get
            {
                return this.txtFriendlyText.Text;
            }
        }

        public WaykAuthChallengeDialog(string okText, string cancelText) : this(okText, cancelText, BuilderHelper.CreateBuilder("Windows.WaykAuthChallengeDialog"))
        {

        }

        private WaykAuthChallengeDialog(string okText, string cancelText, Builder builder) : base(builder.GetObject("WaykAuthChallengeDialog").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // These captions are fixed English strings set after BuilderHelper.Translate, so they
            // replace whatever text the builder file or translation gave the labels.
            this.lblPfp.Text = "Prompt For Permission";
            this.lblFriendlyName.Text = "Friendly Name";
            this.lblFriendlyText.Text = "Friendly Text";
            this.butOk.Label = okText;
            this.butCancel.Label = cancelText;
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
    }
}
