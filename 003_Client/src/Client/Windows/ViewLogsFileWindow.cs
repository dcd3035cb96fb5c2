/*
 * Collects a sender's email, name, company and message in a modal dialog. The constructor splits a
 * stored company/name value into its two fields and fills the entries and the details box. OK
 * checks the email, copies the entries back into the held EmailInfo object and responds Accept.
 * Reading EmailInfo then trims the email, merges company and name back into one company/name
 * string, and converts the message for web display.
 */
using Client.Helpers;
using Gtk;
using ApplicationManager = Daldevel.RemoteDesktopManager.Managers.ApplicationManager;
using LocalizationManager = Daldevel.RemoteDesktopManager.Managers.LocalizationManager;
using LogManager = Daldevel.RemoteDesktopManager.Managers.LogManager;
using OptionManager = Daldevel.RemoteDesktopManager.Managers.OptionManager;
using UIManager = Daldevel.RemoteDesktopManager.Managers.UIManager;
using Window = Gtk.Window;
using Core;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Windows
{
    public class ViewLogsFileWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtCompany;

        [Builder.Object]
        private readonly Entry txtEmail;

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Label lblTitle;

        [Builder.Object]
        private readonly TextView txtViewDetails;

        /// <summary>
        /// Holds the object the caller passed in, which the constructor, OnOk and the EmailInfo
        /// getter all modify in place.
        /// </summary>
        private EmailInfo _emailInfo;
        public ViewLogsFileWindow(EmailInfo emailInfo, string body, IWindow window) : this(emailInfo, body, window, BuilderHelper.CreateBuilder("Windows." + nameof(ViewLogsFileWindow)))
        {
        }
        private ViewLogsFileWindow(EmailInfo emailInfo, string body, IWindow window, Builder builder) : base(builder.GetObject("Main").Handle)
        {
            builder.Autoconnect(this);
            this.Translate();

            this.EmailInfo = emailInfo;

            // Only a slash after the first character splits the value, and at most into two parts.
            // For example, "Acme/Jane Doe" gives company "Acme" and name "Jane Doe", while "A/B/C"
            // gives "A" and "B/C".
            if (this._emailInfo.CompanyName.IndexOf('/') > 0)
            {
                string[] temp = this._emailInfo.CompanyName.Split(new char[] { '/' }, 2);
                this._emailInfo.CompanyName = temp[0];
                this._emailInfo.Name = temp[1];
            }

            this.txtEmail.Text = this._emailInfo.Email.NullToEmpty();
            this.txtName.Text = this._emailInfo.Name.NullToEmpty();
            this.txtCompany.Text = this._emailInfo.CompanyName.NullToEmpty();

            // An empty body keeps the message already held in EmailInfo and leaves the details box
            // empty.
            if (!string.IsNullOrEmpty(body))
            {
                this._emailInfo.Message = body;
                this.txtViewDetails.Buffer.Text = body;
            }

            this.lblTitle.Text = UIResources.FrmRDMOSendDBSchemaMessage_WizardTitle;

        }

        public EmailInfo EmailInfo
        {
            get
            {
                // A null email becomes empty before trimming. Company and name are then joined
                // with a slash when both are present, so "Acme" and "Jane" read back as
                // "Acme/Jane", and a lone name moves into the company field.
                this._emailInfo.Email = this._emailInfo.Email.NullToEmpty().Trim();

                //Merge Name And Company
                if (!string.IsNullOrEmpty(_emailInfo.CompanyName) && !string.IsNullOrEmpty(this._emailInfo.Name))
                {
                    this._emailInfo.CompanyName = (this._emailInfo.CompanyName + "/" + this._emailInfo.Name).Trim();
                }
                else if (!string.IsNullOrEmpty(this._emailInfo.CompanyName) && string.IsNullOrEmpty(this._emailInfo.Name))
                {
                    this._emailInfo.CompanyName = this._emailInfo.CompanyName.Trim();
                }
                else if (string.IsNullOrEmpty(this._emailInfo.CompanyName) && !string.IsNullOrEmpty(this._emailInfo.Name))
                {
                    this._emailInfo.CompanyName = this._emailInfo.Name.Trim();
                }

                this._emailInfo.Message = AdaptDetailsForWeb(this._emailInfo.Message);

                return this._emailInfo;
            }
            private set { this._emailInfo = value; }
        }

        /// <summary>
        /// An empty or null message becomes an empty string. Otherwise the message gets a leading
        /// &lt;br/&gt; and its line breaks are converted by ReplaceEnterForWeb.
        /// </summary>
        private static string AdaptDetailsForWeb(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return "<br/>" + text.ReplaceEnterForWeb();
        }

        private void OnCancel(object sender, System.EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, System.EventArgs args)
        {
            // The fields are copied only after the email passes validation; otherwise the dialog
            // stays open and shows a message.
            if (this.CanSaveFromControls())
            {
                this._emailInfo.Email = this.txtEmail.Text;
                this._emailInfo.Name = this.txtName.Text;
                this._emailInfo.CompanyName = this.txtCompany.Text;
                this._emailInfo.Message = this.txtViewDetails.Buffer.Text;
                this.Respond(ResponseType.Accept);
                Hide();
            }
        }

        private bool CanSaveFromControls()
        {
            // An empty email and a malformed email get separate messages, and name and company are
            // not required.
            if (string.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                return false;
            }

            if (!ValidationHelper.IsValidEmail(this.txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsInvalid);
                return false;
            }

            return true;
        }
    }
}
