/*
 * Asks for a comment and an optional ticket number when a logged connection is closed, showing its
 * start and end times, or shows them read-only. IsRequired and IsTicketRequired decide whether OK
 * and Cancel can be used, and every text change re-checks them through SetControlStates. A button
 * pastes the most recent comment from the option store. OK records a non-empty, editable comment
 * there before answering Ok.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Managers;
using Client.Helpers;
using Gtk;
using System;

namespace Client.Windows
{
	public class ConnectionLogCloseConnectionCommentWindow : BaseModalDialog
	{
		#region Private fields

		[Gtk.Builder.Object]
		private readonly Gtk.Label lblTitle = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtName = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtStart = null;
		
		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtEnd = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Entry txtTicketNumber = null;

		[Gtk.Builder.Object]
		private readonly Gtk.TextView txtComment = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Button butCancel = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Button butOk = null;

		[Gtk.Builder.Object]
		private readonly Gtk.Button butLastComment = null;

		/// <summary>
		/// Backing fields for the two required flags. Set them through their properties so the
		/// buttons update at once.
		/// </summary>
		private bool isRequired;
		private bool isTicketRequired;

		#endregion

		#region Constructor

		public ConnectionLogCloseConnectionCommentWindow(DateTime? startDateTime, DateTime? endDateTime, bool readOnly = false)
			: this(startDateTime, endDateTime, readOnly, BuilderHelper.CreateBuilder("Windows.ConnectionLogCloseConnectionCommentWindow"))
		{
		}

		private ConnectionLogCloseConnectionCommentWindow(DateTime? startDateTime, DateTime? endDateTime, bool readOnly, Builder builder)
			: base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);

			// Read-only mode locks both inputs and hides the last-comment button, since nothing
			// can be pasted.
			if (readOnly)
			{
				this.lblTitle.Text = Daldevel.RemoteDesktopManager.Properties.UIResources.lblViewEntryComment;
				this.txtComment.Sensitive = false;
				this.txtTicketNumber.Sensitive = false;
				this.butLastComment.Visible = false;
			}
			else
			{
				// Enabled only when a remembered comment exists, and that comment becomes its
				// tooltip.
				this.butLastComment.Sensitive = !string.IsNullOrEmpty(OptionManager.OptionExtension.LastClosePromptMru.First);
				if (this.butLastComment.Sensitive)
				{
					this.butLastComment.TooltipText = OptionManager.OptionExtension.LastClosePromptMru.First;
				}
			}

			// ToText formats the nullable times; they are set in both modes.
			this.txtStart.Text = startDateTime.ToText();
			this.txtEnd.Text = endDateTime.ToText();
		}
		
		#endregion

		#region Properties

		public string Comment
		{
			get
			{
				return this.txtComment.Buffer.Text;
			}
			set
			{
				this.txtComment.Buffer.Text = value;
			}
		}

		public bool IsRequired
		{
			get
			{
				return this.isRequired;
			}
			set
			{
				this.isRequired = value;
				this.SetControlStates();
			}
		}

		public bool IsTicketRequired
		{
			get
			{
				return this.isTicketRequired;
			}
			set
			{
				this.isTicketRequired = value;
				this.SetControlStates();
			}
		}

		public string Name
		{
			get
			{
				return this.txtName.Text;
			}
			set
			{
				this.txtName.Text = value;
			}
		}

		public string TicketNumber
		{
			get
			{
				return this.txtTicketNumber.Text;
			}
			set
			{
				this.txtTicketNumber.Text = value;
			}
		}

		#endregion

		#region Methods

		public void DisableEditTicketNumber()
		{
			this.txtTicketNumber.Sensitive = false;
		}

		private static bool IsEmpty(String s)
		{
			// Treats null, empty and whitespace-only text as empty; for example, a comment of
			// "\r\n  " counts as empty.
			return s == null || string.IsNullOrEmpty(s.Replace("\r\n", " ").Trim());
		}

		#endregion

		#region Event handler

		private void OnCancel(object sender, EventArgs args)
		{
			// Respond hands the result to the caller, and Hide only hides the dialog, so its
			// properties can still be read afterwards.
			this.Respond(ResponseType.Cancel);
			this.Hide();
		}

		private void OnCommentChanged(object sender, EventArgs args)
		{
			this.SetControlStates();
		}

		private void OnLastComment(object sender, EventArgs args)
		{
			this.txtComment.Buffer.Text = OptionManager.OptionExtension.LastClosePromptMru.First;
		}

		private void OnOk(object sender, EventArgs args)
		{
			// Only text the user could edit is saved, so read-only views never add to the
			// remembered comments. The option extension is saved right away.
			if (!IsEmpty(this.Comment) && this.txtComment.Sensitive)
			{
				OptionManager.OptionExtension.LastClosePromptMru.Add(this.Comment);
				OptionManager.SaveOptionExtension();
			}
			this.Respond(ResponseType.Ok);
			this.Hide();
		}

		private void OnTicketChanged(object sender, EventArgs args)
		{
			this.SetControlStates();
		}

		private void SetControlStates()
		{
			// OK needs each required field to be non-empty. For example, with IsRequired true and
			// an empty comment, OK stays off whatever the ticket holds. Cancel is off whenever
			// either field is required, which forces an answer.
			this.butOk.Sensitive = (!IsEmpty(this.Comment) || !this.isRequired) && (!IsEmpty(this.TicketNumber) || !this.isTicketRequired);
			this.butCancel.Sensitive = !this.isRequired && !this.isTicketRequired;
		}
		
		#endregion
	}
}
