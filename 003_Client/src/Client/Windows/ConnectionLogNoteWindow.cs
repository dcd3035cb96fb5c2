/*
 * Edits a connection log note or, in read-only mode, shows it. OK is enabled only while the note
 * has non-whitespace text.
 */
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows
{
	public class ConnectionLogNoteWindow : BaseModalDialog
	{
		#region Private fields

		[Gtk.Builder.Object]
		private readonly Gtk.Label lblTitle = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.TextView txtNotes = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Button butOk = null;

		private bool enableMessage = true;

		#endregion

		#region Constructor

		public ConnectionLogNoteWindow(bool readOnly = false)
			: this(BuilderHelper.CreateBuilder("Windows.ConnectionLogNoteWindow"))
		{
			// Runs after the builder constructor, so the widgets are already bound. Read-only mode
			// locks the text and retitles the dialog.
			if (readOnly)
			{
				this.txtNotes.Sensitive = false;
				this.lblTitle.Text = Daldevel.RemoteDesktopManager.Properties.UIResources.lblViewEntryComment;
			}
		}

		private ConnectionLogNoteWindow(Builder builder)
			: base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);
		}

		#endregion

		#region Properties

		public string Message
		{
			get
			{
				return this.txtNotes.Buffer.Text;
			}
			set
			{
				// Null is stored as empty text.
				this.txtNotes.Buffer.Text = value ?? string.Empty;
			}
		}

		#endregion
		
		#region Event handler

		private void OnNoteChange(object sender, EventArgs args)
		{
			this.butOk.Sensitive = !string.IsNullOrWhiteSpace(this.txtNotes.Buffer.Text);
		}
		
		#endregion
	}
}
