/*
 * Modal dialog that asks for an organization passphrase and exposes the typed text. Its OK button
 * is enabled only while the entry is non-empty.
 */
using System;
using Client.Helpers;
using Gtk;

namespace Client.Windows
{	
	public class PassPortalOrganizationPassphraseWindow : BaseModalDialog
	{
		
		[Builder.Object] private readonly Entry txtPassphrase;
		[Builder.Object] private readonly Button butOk;

		public PassPortalOrganizationPassphraseWindow() : this(BuilderHelper.CreateBuilder("Windows.PassPortalOrganizationPassphraseWindow")) { }

		private PassPortalOrganizationPassphraseWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
		}

		public string Passphrase => this.txtPassphrase.Text;

		private void OnPasswordChange(object sender, EventArgs args)
		{
			butOk.Sensitive = !string.IsNullOrEmpty(this.txtPassphrase.Text);
		}
	}
}
