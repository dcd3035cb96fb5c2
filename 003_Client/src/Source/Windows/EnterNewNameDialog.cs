/*
 * A modal dialog that asks for a new name, prefilled with the old one. OK responds Yes, Cancel
 * responds Cancel, and both then hide the dialog so the caller can read Name.
 */
using System;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class EnterNewNameDialog : BaseModalDialog
    {
        [Builder.ObjectAttribute]
        private readonly Entry txtName = null;

        [Builder.ObjectAttribute]
        private readonly Button butOk = null;

        public EnterNewNameDialog(string oldName) : this(oldName, BuilderHelper.CreateBuilder("Windows.EnterNewNameDialog"))
        {
        }

        private EnterNewNameDialog(string oldName, Builder builder) : base(builder.GetObject("EnterNewNameDialog").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtName.Text = oldName;
        }

        /// <summary>
        /// Reads the entry text directly; no copy of the name is kept.
        /// </summary>
        public string Name
        {
            get { return txtName.Text; }
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Yes);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        /// <summary>
        /// OK is enabled only while the name is non-empty.
        /// </summary>
        private void OnNameChanged(object sender, EventArgs args)
        {
            this.butOk.Sensitive = !String.IsNullOrEmpty(Name);
        }
    }
}
