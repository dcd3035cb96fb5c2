/*
 * Modal prompt for a comment, a name and a ticket number, shown when a connection is opened or
 * when credentials are viewed. OK is enabled only while each required field has non-blank text;
 * the IsRequired and IsTicketRequired setters and the text-change handlers all recompute this. A
 * last-comment button fills the comment from the first entry of a most-recently-used list kept in
 * the options. Pressing OK adds a non-empty comment to that list and saves the options. In
 * read-only mode the comment and ticket fields are disabled and the last-comment button is hidden.
 */
using System;
using Gtk;
using Client;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class ConnectionLogOpenConnectionCommentWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Button butLastComment;
        [Builder.Object]
        private readonly Button butOk;
        [Builder.Object]
        private readonly Label lblTitle;
        [Builder.Object]
        private readonly TextView txtComment;
        [Builder.Object]
        private readonly Entry txtName;
        [Builder.Object]
        private readonly Entry txtTicketNumber;

        /// <summary>
        /// Both flags start false, and SetControlStates is not called in the constructor. Until a
        /// setter or a text change runs it, OK keeps the state set in the layout.
        /// </summary>
        private bool isRequired;
        private bool isTicketRequired;

        public ConnectionLogOpenConnectionCommentWindow(bool isOpenCredentialComment = false, bool readOnly=false) : this(isOpenCredentialComment, readOnly, BuilderHelper.CreateBuilder("Windows.ConnectionLogOpenConnectionCommentWindow"))
        {
        }

        private ConnectionLogOpenConnectionCommentWindow(bool isOpenCredentialComment, bool readOnly, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);

            BuilderHelper.Translate(this);

            if (isOpenCredentialComment)
                lblTitle.Text = UIResources.lblCredentialsViewedComment;
            
            txtComment.Sensitive = !readOnly;
            txtTicketNumber.Sensitive = !readOnly;
            butLastComment.Visible = !readOnly;
            // Enabled only when a previous comment exists, in which case the tooltip shows that
            // comment.
            butLastComment.Sensitive = !string.IsNullOrEmpty(OptionExtension.LastOpenPromptMru.First);
            
            if (butLastComment.Sensitive)
                butLastComment.TooltipText = OptionExtension.LastOpenPromptMru.First;
        }

        public string Comment
        {
            get { return txtComment.Buffer.Text; }
            set { txtComment.Buffer.Text = value; }
        }

        public bool IsRequired
        {
            get { return isRequired; }

            set
            {
                isRequired = value;
                SetControlStates();
            }
        }

        public bool IsTicketRequired
        {
            get { return isTicketRequired; }

            set
            {
                isTicketRequired = value;
                SetControlStates();
            }
        }

        public string Name
        {
            get { return txtName.Text; }
            set { txtName.Text = value; }
        }

        public string TicketNumber
        {
            get { return txtTicketNumber.Text; }
            set { txtTicketNumber.Text = value; }
        }
 
        /// <summary>
        /// Null, empty and whitespace-only text all count as empty. CRLF pairs are turned into
        /// spaces before trimming, so "\r\n  " is empty.
        /// </summary>
        private static bool IsEmpty(string s)
        {
            return s == null || string.IsNullOrEmpty(s.Replace("\r\n", " ").Trim());
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnCommentChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnLastComment(object sender, EventArgs args)
        {
            txtComment.Buffer.Text = OptionExtension.LastOpenPromptMru.First;
        }

        private void OnOk(object sender, EventArgs args)
        {
            // A comment in a read-only prompt is not recorded, because its field is insensitive.
            if (!IsEmpty(Comment) && txtComment.Sensitive)
            {
                OptionExtension.LastOpenPromptMru.Add(Comment);
                OptionManager.SaveOptionExtension();
            }
            
            Respond(ResponseType.Ok);
            Hide();
        }

        private void OnTicketChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void SetControlStates()
        {
            // For example, with IsRequired true and IsTicketRequired false, OK becomes enabled as
            // soon as the comment has non-blank text, whatever the ticket field holds.
            butOk.Sensitive = ((!IsEmpty(Comment) || !isRequired) &&
                              (!IsEmpty(TicketNumber) || !isTicketRequired));
        }
    }
}
