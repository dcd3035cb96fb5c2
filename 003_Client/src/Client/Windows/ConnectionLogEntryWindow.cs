/*
 * Shows every recorded detail of one connection log entry in a dialog. The constructor copies each
 * field of the entity into its widget once, and nothing is read back. Null strings become empty
 * text, nullable dates go through ToText, and the embedded flag shows unchecked when unset.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows
{
	public class ConnectionLogEntryWindow : BaseModalDialog
	{
		#region Private fields

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtConnection = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtConnectionType = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtGroup = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtMessage = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtStart = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtEnd = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.TextView txtNotes = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtUsername = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.CheckButton chkOpenEmbeddedTabbed = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtDatabaseUser = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtMachineName = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtMessageType = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtApplication = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtHost = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtVersion = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtClosedBy = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtCloseTime = null;

		[Gtk.Builder.Object]
		private readonly Gtk.TextView txtOnOpenComment = null;

		[Gtk.Builder.Object]
		private readonly Gtk.TextView txtOnCloseComment = null;

		#endregion

		#region Constructor

		public ConnectionLogEntryWindow(ConnectionLogEntity logEntity)
			: this(logEntity, BuilderHelper.CreateBuilder("Windows.ConnectionLogEntryWindow"))
		{
		}

		private ConnectionLogEntryWindow(ConnectionLogEntity logEntity, Builder builder)
			: base(builder.GetObject("MainWidget").Handle)
		{
			// Autoconnect must bind the fields before the assignments below.
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);

			this.txtConnection.Text = logEntity.ConnectionName ?? string.Empty;
			this.txtConnectionType.Text = logEntity.ConnectionTypeName ?? string.Empty;
			this.txtGroup.Text = logEntity.GroupName ?? string.Empty;
			this.txtMessage.Text = logEntity.Message ?? string.Empty;
			this.txtStart.Text = logEntity.StartDateTime.ToText();
			this.txtEnd.Text = logEntity.EndDateTime.ToText();
			this.txtNotes.Buffer.Text = logEntity.Comment ?? string.Empty;
			this.txtUsername.Text = logEntity.Username ?? string.Empty;
			// An unset IsEmbedded leaves the box unchecked.
			this.chkOpenEmbeddedTabbed.Active = logEntity.IsEmbedded.GetValueOrDefault();
			this.txtDatabaseUser.Text = logEntity.LoggedUserName ?? string.Empty;
			this.txtMachineName.Text = logEntity.MachineName ?? string.Empty;
			// The message type is shown as its ConnectionLogMessage name only when it has a value
			// that the enum defines. An unset or unknown number shows empty text rather than a
			// bare number.
			this.txtMessageType.Text = logEntity.MessageType.HasValue && Enum.IsDefined(typeof(ConnectionLogMessage), logEntity.MessageType)
				? ((ConnectionLogMessage)logEntity.MessageType.Value).ToString()
				: string.Empty;
			this.txtApplication.Text = logEntity.Application ?? string.Empty;
			this.txtHost.Text = logEntity.HostName ?? string.Empty;
			this.txtVersion.Text = logEntity.Version ?? string.Empty;
			// Who closed the connection by hand, shown with the matching manual close time on the
			// next line.
			this.txtClosedBy.Text = logEntity.ManualClosedBy ?? string.Empty;
			this.txtCloseTime.Text = logEntity.ManualEndDateTime.ToText();
			// The comments entered when the connection was opened and when it was closed.
			this.txtOnOpenComment.Buffer.Text = logEntity.Prompt ?? string.Empty;
			this.txtOnCloseComment.Buffer.Text = logEntity.ClosePrompt ?? string.Empty;
		}
		#endregion
	}
}
