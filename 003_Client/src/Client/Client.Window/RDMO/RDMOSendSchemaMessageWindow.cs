/*
 * Collects an email address, a name, a company and a message for sending a schema, and hands them
 * back as an EmailInfo. The window stores company and name combined as "Company/Name" in
 * CompanyName. The constructor splits that back into two fields, and the EmailInfo getter joins
 * them again. The getter adapts the object in place only once, on its first read after
 * construction or after OK. OK copies the form into the object only when the email passes
 * validation.
 */
using System;
using Gtk;
using Client.Helpers;
using Core;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Client.Windows.RDMO
{
    public class RDMOSendSchemaMessageWindow : BaseModalDialog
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

        private EmailInfo emailInfo;
        /// <summary>
        /// Set once the getter has trimmed and combined the fields, so later reads return the
        /// object as is; OnOk clears it so the edited fields are adapted again.
        /// </summary>
        private bool isEmailInfoAdapted;

        public RDMOSendSchemaMessageWindow(EmailInfo emailInfo, string body, IWindow window) : this(emailInfo, body, window, BuilderHelper.CreateBuilder("Windows.RDMO.RDMOSendSchemaMessageWindow"))
        {
        }

        private RDMOSendSchemaMessageWindow(EmailInfo emailInfo, string body, IWindow window, Builder builder) : base(builder.GetObject("RDMOSendSchemaMessageView").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Uses the private setter, which only stores the object, so no adaptation happens at
            // construction.
            EmailInfo = emailInfo;

            //Automatically split company/name it's used, when send RDM files/schema
            if (this.emailInfo.CompanyName.IndexOf('/') > 0)
            {
                string[] arrCompany = this.emailInfo.CompanyName.Split(new char[] { '/' }, 2);
                this.emailInfo.CompanyName = arrCompany[0];
                this.emailInfo.Name = arrCompany[1];
            }

            txtEmail.Text = this.emailInfo.Email.NullToEmpty();
            txtName.Text = this.emailInfo.Name.NullToEmpty();
            txtCompany.Text = this.emailInfo.CompanyName.NullToEmpty();

            // A non-empty body overrides the message already on the EmailInfo and is shown in the
            // details view.
            if (!string.IsNullOrEmpty(body))
            {
                this.emailInfo.Message = body;
                txtViewDetails.Buffer.Text = body;
            }

            lblTitle.Text = UIResources.FrmRDMOSendDBSchemaMessage_WizardTitle;
        }

        public EmailInfo EmailInfo
        {
            get
            {
                if (isEmailInfoAdapted)
                {
                    return emailInfo;
                }
                isEmailInfoAdapted = true;

                emailInfo.Email = (emailInfo.Email).NullToEmpty().Trim();

                // The three branches combine or trim the fields: "Acme" and "Jane" give
                // "Acme/Jane". Company alone is trimmed. Name alone is copied into CompanyName,
                // and Name itself is left as it was. When both are empty, CompanyName is left
                // unchanged.
                if (!string.IsNullOrEmpty(emailInfo.CompanyName) && !string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = (emailInfo.CompanyName + "/" + emailInfo.Name).Trim();
                }
                else if ((!string.IsNullOrEmpty(emailInfo.CompanyName) && string.IsNullOrEmpty(emailInfo.Name)))
                {
                    emailInfo.CompanyName = emailInfo.CompanyName.Trim();
                }
                else if ((string.IsNullOrEmpty(emailInfo.CompanyName) && !string.IsNullOrEmpty(emailInfo.Name)))
                {
                    emailInfo.CompanyName = emailInfo.Name.Trim();
                }

                // The message is converted for the web only on this first read, since a second
                // conversion would add another "<br/>" prefix.
                emailInfo.Message = AdaptDetailsForWeb(emailInfo.Message);

                return emailInfo;
            }

            private set
            {
                emailInfo = value;
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty text; otherwise the text's line breaks are
        /// converted by StringUtils.ReplaceEnterForWeb and "&lt;br/&gt;" is placed in front.
        /// </summary>
        private static string AdaptDetailsForWeb(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            text = "<br/>" + StringUtils.ReplaceEnterForWeb(text);

            return text;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            if (CanSaveFromControls())
            {
                // The raw entry texts are stored here untrimmed; the next EmailInfo read trims the
                // email and combines company and name.
                emailInfo.Email = txtEmail.Text;
                emailInfo.Name = txtName.Text;
                emailInfo.CompanyName = txtCompany.Text;
                emailInfo.Message = txtViewDetails.Buffer.Text;
                isEmailInfoAdapted = false;
                Respond(ResponseType.Accept);
                Hide();
            }
        }

        /// <summary>
        /// An empty email and a malformed one each show their own validation message, and the
        /// dialog stays open.
        /// </summary>
        private bool CanSaveFromControls()
        {
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                return false;
            }
            if (!ValidationHelper.IsValidEmail(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsInvalid);
                return false;
            }

            return true;
        }
    }
}
